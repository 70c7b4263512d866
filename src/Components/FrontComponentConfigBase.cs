/*
 * Gives a Blazor module component its typed config and a pipeline for rendering its content. On
 * initialization the stored config for ModuleKey and the current site is loaded, or a new one is
 * built, and any unmatched attributes are then applied to it. RenderContent builds the content
 * fragment in steps. It wraps the default render with the PreComponent and PostComponent fragments
 * and lets a configured ContentComponent replace it with another component type. It then either
 * returns the fragment bare or hands it to the base class. configureContent is read on every
 * RenderContent call, so a derived class sets it before rendering.
 */
using Elvavex.Config;
using Elvavex.Extensions.Web.Models;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Services;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Extensions;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Primitives;
using System.Linq;

namespace Elvavex.WebModules.Components
{
    /// <summary>
    /// TConfig needs a parameterless constructor so that a fresh config can be built when none is
    /// stored.
    /// </summary>
    public abstract class FrontComponentConfigBase<TConfig> : Elvavex.Web.Components.FrontComponentBase, Elvavex.Web.Components.IFrontComponentConfig where TConfig : class, IModuleConfig, new()
    {
        [Parameter]
        public string ModuleKey { get; set; }

        #region Properties
        /// <summary>
        /// Collects every attribute that matches no declared parameter; initConfig copies these
        /// onto the config.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> Attributes { get; set; }
        [Parameter]
        public int ModuleKeyInstance { get; set; } = 0;

        /// <summary>
        /// Both fragments receive a tuple of this component and the model being rendered;
        /// RenderContent places them before and after the default content.
        /// </summary>
        [Parameter]
        public RenderFragment<Tuple<FrontComponentConfigBase<TConfig>, object>> PreComponent { get; set; }
        [Parameter]
        public RenderFragment<Tuple<FrontComponentConfigBase<TConfig>, object>> PostComponent { get; set; }

        protected object customTemplateControl = null;

        [Inject]
        protected Services.ComponentContentService componentContentService { get; set; }

        #endregion
        #region ConfigProperties

        public TConfig Config { get; set; }
        #endregion
        #region Base
        protected override async Task OnInitializedAsync()
        {
            // initConfig runs before the base initialization, so Config is already built when that
            // runs.
            initConfig();

            await base.OnInitializedAsync();
        }

        protected virtual void initConfig()
        {
            // AsActual looks up the stored config by ModuleKey and site name; when it returns
            // null, a new config with the same keys is used, so Config is not null after this.
            Config = new TConfig { ModuleKey = ModuleKey, SiteName = this.site.FullName }.AsActual<TConfig>() ?? new TConfig { ModuleKey = ModuleKey, SiteName = this.site.FullName };

            // Attributes passed to the component override the stored values.
            if (Attributes?.Any() == true) Config.SetProperties(Attributes);

            // A null MenuTitle keeps the current menuTitle.
            menuTitle = Config.MenuTitle ?? menuTitle;
        }

        protected override async Task editConfig()
        {
            // Guards calls made before initialization; the failure message is shown with a time of
            // 10000.
            if (Config == null)
            {
                await this.modalService.ShowMessageAsync(MessageLevel.Failure, "Config is not initialized.", time: 10000);
                return;
            }
            await editPersistable(Config, "Edit config", true);
        }

        #endregion

        #region BaseProperties

        /// <summary>
        /// Exposes the typed Config through the non-generic interface.
        /// </summary>
        IModuleConfig IFrontComponentConfig.Config
        {
            get => Config;
        }

        #endregion

        #region BaseMethods

        protected virtual RenderFragment<TModel> customRender<TModel, TImplementation>(Func<FrontComponentBase, TImplementation, RenderFragment<TModel>> templateImplementation, RenderFragment<TModel> defaultRender)
        {
            // With no ContentComponent configured, the default render is used unchanged.
            if (string.IsNullOrEmpty(Config?.ContentComponent)) return defaultRender;
            return CustomRender(Config.ContentComponent, templateImplementation, defaultRender);

        }

        protected override Task afterComponentRender()
        {
            // Passes the runtime class name of the derived component, together with ModuleKey, to
            // the script interop extension.
            return jsRuntime.AfterComponentRender(GetType().Name, ModuleKey);
        }

        public override RenderFragment<TModel> CustomRender<TModel, TImplementation>(string component, Func<FrontComponentBase, TImplementation, RenderFragment<TModel>> templateImplementation, RenderFragment<TModel> defaultRender)
        {
            var contentType = componentContentService.GetContentType(component);
            // The comparison with this component's own type stops a config that names this
            // component from rendering it inside itself.
            if (contentType != null && contentType != this.GetType())
            {
                // The replacement component receives the model as its Model parameter, and it
                // receives the config's ModuleKey only when it declares a ModuleKey property.
                return m => b =>
                {
                    b.OpenComponent(1, contentType);
                    b.AddAttribute(2, nameof(IDevComponentContent<TModel>.Model), m);
                    if (contentType.GetProperty(nameof(IModuleContent.ModuleKey)) != null) b.AddAttribute(3, nameof(IModuleContent.ModuleKey), Config.ModuleKey);

                    b.CloseComponent();
                };
                
            }
            // An unknown component name, or this component's own type, falls through to the base
            // handling.
            return base.CustomRender(component, templateImplementation, defaultRender);
        }
        /// <summary>
        /// This base renders nothing by itself; a derived component's override supplies the markup.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {

        }
        protected Action<ComponentContentOptions> configureContent { get; set; }
        protected override RenderFragment RenderContent<TModel>(TModel model, RenderFragment<TModel> defaultRender, RenderFragment componentMenu = null)
        {
            ComponentContentOptions options = new ComponentContentOptions();

            // Options start at their defaults on each call, and a derived class adjusts them
            // through this delegate.
            configureContent?.Invoke(options);

            var render = defaultRender;

            if(PreComponent != null || PostComponent != null)
            {
                // Built once per call and shared by both fragments.
                var t = new Tuple<FrontComponentConfigBase<TConfig>, object>(this, model);
                // The wrapper keeps defaultRender between the two fragments, and it uses fixed
                // sequence numbers so the render diff stays stable across renders.
                render = m => __builder2 =>
                {
                    __builder2.AddMarkupContent(0, "\r\n        \r\n        ");
                    __builder2.AddContent(1, PreComponent?.Invoke(t));
                    __builder2.AddMarkupContent(2, "\r\n\r\n        ");
                    __builder2.AddContent(3, defaultRender(m));
                    __builder2.AddMarkupContent(4, "\r\n\r\n        \r\n        ");
                    __builder2.AddContent(5, PostComponent?.Invoke(t));
                    __builder2.AddMarkupContent(6, "\r\n\r\n    ");
                };
            }


            render = getCustomContentRender(render);
            // With RenderDevcomponent off, the fragment is rendered directly and the base class
            // adds no wrapper or component menu.
            if (!options.RenderDevcomponent) return render(model);
            return base.RenderContent(model, render, componentMenu);
        }

        protected virtual RenderFragment<TModel> getCustomContentRender<TModel>(RenderFragment<TModel> render)
        {
            // The template lambda asks the IDevComponentTemplateContent<TModel> implementation for
            // its TemplateContentRender, passing this component.
            return customRender<TModel, IDevComponentTemplateContent<TModel>>((c, t) => t.TemplateContentRender(c), render);
        }


        #endregion
    }
}
