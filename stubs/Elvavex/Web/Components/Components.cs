// Stand-in for the Elvavex CMS framework: base component of the front modules and its content interfaces.
using Elvavex.Config;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Elvavex.Web.Components;

/// <summary>
/// Base of the front modules: request state (site, page, URL, admin flags), the admin menu around
/// the content, labels, held-back rendering and data carried from prerendering to the circuit.
/// </summary>
public abstract class FrontComponentBase : ComponentBase, IDisposable
{
    private int renderHolds;
    private PersistingComponentStateSubscription? persistingSubscription;

    [Inject] protected NavigationManager navigationManager { get; set; }
    [Inject] protected IJSRuntime jsRuntime { get; set; }
    [Inject] protected FrontRequestInfoService frontRequestInfoService { get; set; }
    [Inject] protected IStateManager stateManager { get; set; }
    [Inject] protected ModalService modalService { get; set; }
    [Inject] protected EditableService editableService { get; set; }
    [Inject] protected HttpContextService contextService { get; set; }
    [Inject] protected NavigationService navigationService { get; set; }
    [Inject] protected FrontHtmlService frontHtmlService { get; set; }
    [Inject] protected PersistentComponentState PrerenderState { get; set; }
    [Inject] private IServiceProvider serviceProvider { get; set; }

    /// <summary>Title of the admin menu; defaults to the type name.</summary>
    protected string menuTitle { get; set; }

    protected FrontComponentBase()
    {
        var name = GetType().Name;
        var tick = name.IndexOf('`');
        menuTitle = tick < 0 ? name : name[..tick];
    }

    #region Request state

    /// <summary>True once the host has set the request state (site, page, URL) for this scope.</summary>
    protected bool StateLoaded => frontRequestInfoService?.GetState() != null;

    protected Site site => frontRequestInfoService?.GetState()?.Site;

    protected Page page => frontRequestInfoService?.GetState()?.Page;

    /// <summary>The absolute URL of the request (the host's, else the navigation manager's).</summary>
    protected string rawUrl => frontRequestInfoService?.GetRawUrl() ?? navigationManager?.Uri;

    public bool isAdmin => frontRequestInfoService?.GetState()?.IsAdmin ?? false;

    public bool isSysadmin => frontRequestInfoService?.GetState()?.IsSysadmin ?? false;

    #endregion

    #region Rendering control

    /// <summary>False while a <see cref="withoutRender"/> scope is open.</summary>
    protected bool allowRender => renderHolds == 0;

    /// <summary>Holds back renders (ShouldRender is false) until the returned scope is disposed.</summary>
    protected IDisposable withoutRender()
    {
        Interlocked.Increment(ref renderHolds);
        return new RenderHold(this);
    }

    protected override bool ShouldRender() => allowRender && base.ShouldRender();

    private sealed class RenderHold(FrontComponentBase owner) : IDisposable
    {
        private bool disposed;

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Interlocked.Decrement(ref owner.renderHolds);
        }
    }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        if (persistingSubscription == null && PrerenderState != null)
            persistingSubscription = PrerenderState.RegisterOnPersisting(persistDataInPrerender);
        return base.SetParametersAsync(parameters);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (allowRender) await afterComponentRender();
    }

    /// <summary>Runs after each render of the component in the browser.</summary>
    protected virtual Task afterComponentRender() => Task.CompletedTask;

    #endregion

    #region Prerender state

    /// <summary>
    /// Called when the prerendered state is persisted: saves this component's data under
    /// <see cref="getPrerenderCacheKey"/>, so the interactive render can take it instead of loading it again.
    /// </summary>
    protected virtual async Task persistDataInPrerender()
    {
        var key = getPrerenderCacheKey();
        if (!string.IsNullOrEmpty(key)) await saveDataInPrerender(key);
    }

    /// <summary>Writes the component's data to <see cref="PrerenderState"/> under the key.</summary>
    protected virtual Task saveDataInPrerender(string key) => Task.CompletedTask;

    /// <summary>The key of the component's prerendered data; null: nothing is carried over.</summary>
    protected virtual string getPrerenderCacheKey() => null;

    #endregion

    #region Admin menu and content

    /// <summary>CSS classes of the component's box: the component name, and "component-admin" for administrators.</summary>
    public virtual string GetEditClasses()
        => $"component component-{menuClass()}" + (isAdmin ? " component-admin" : "");

    private string menuClass()
    {
        var name = GetType().Name;
        var tick = name.IndexOf('`');
        return (tick < 0 ? name : name[..tick]).ToLowerInvariant();
    }

    /// <summary>
    /// Renders the model with <paramref name="defaultRender"/> inside the component box, after the
    /// admin menu (with <paramref name="componentMenu"/> as its extra buttons).
    /// </summary>
    protected virtual RenderFragment RenderContent<TModel>(TModel model, RenderFragment<TModel> defaultRender, RenderFragment componentMenu = null)
        where TModel : IComponentModel
    {
        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dev-component");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", GetEditClasses());
            builder.AddContent(4, ComponentMenu(false, componentMenu));
            builder.AddContent(5, defaultRender?.Invoke(model));
            builder.CloseElement();
            builder.CloseElement();
        };
    }

    /// <summary>The admin menu of the component without extra buttons.</summary>
    public RenderFragment ComponentMenu() => ComponentMenu(false, null);

    /// <summary>The admin menu of the component (administrators only): title, extra buttons and, when allowed, "config".</summary>
    public virtual RenderFragment ComponentMenu(bool allowEditConfig, RenderFragment content)
    {
        return builder =>
        {
            if (!isAdmin) return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "component-menu");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "component-title");
            builder.AddContent(4, menuTitle);
            builder.CloseElement();
            builder.AddContent(5, content);
            if (allowEditConfig)
            {
                builder.OpenElement(6, "component-button");
                builder.AddAttribute(7, "class", "config");
                builder.AddAttribute(8, "title", "Nastavení");
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, editConfig));
                builder.AddContent(10, "config");
                builder.CloseElement();
            }
            builder.CloseElement();
        };
    }

    /// <summary>A box shown to administrators when hovering over the item.</summary>
    public virtual RenderFragment AdminHover(RenderFragment content)
    {
        return builder =>
        {
            if (!isAdmin) return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "admin-hover");
            builder.AddContent(2, content);
            builder.CloseElement();
        };
    }

    /// <summary>An admin button running <paramref name="action"/>; administrators only.</summary>
    public virtual RenderFragment EditMenu(Func<Task> action, bool withAdminHover = true, string title = "Upravit", string cssClass = "edit")
    {
        RenderFragment button = builder =>
        {
            builder.OpenElement(0, "component-button");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "title", title);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
            builder.AddContent(4, title);
            builder.CloseElement();
        };
        return builder =>
        {
            if (!isAdmin) return;
            builder.AddContent(0, withAdminHover ? AdminHover(button) : button);
        };
    }

    public virtual RenderFragment ComponentLoading() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "component-loading");
        builder.AddContent(2, RawLabelString("component-loading", "Načítám..."));
        builder.CloseElement();
    };

    /// <summary>Opens the editor of the module's config; components without a config have none.</summary>
    protected virtual Task editConfig() => Task.CompletedTask;

    /// <summary>
    /// Edits the item in the editable dialog and saves it through its persistable service when the
    /// dialog is confirmed; <paramref name="reloadPage"/> then reloads the page so every module sees it.
    /// </summary>
    protected virtual async Task editPersistable(IPersistable item, string title, bool reloadPage = false)
    {
        await modalService.EditableAsync<IPersistable>(title, default, new EditableContext(item, null, false), async (ok, edited) =>
        {
            if (ok && edited != null)
            {
                savePersistable(edited);
                if (reloadPage)
                    navigationManager.NavigateTo(rawUrl, forceLoad: true);
                else
                    await InvokeAsync(StateHasChanged);
            }
            return true;
        });
    }

    private void savePersistable(IPersistable item)
    {
        var serviceType = typeof(IPersistableService<>).MakeGenericType(item.GetType());
        var service = serviceProvider.GetService(serviceType)
            ?? throw new InvalidOperationException($"No persistable service is registered for '{item.GetType().Name}'.");
        serviceType.GetMethod(nameof(IPersistableService<IPersistable>.Save))!.Invoke(service, [item]);
    }

    /// <summary>
    /// The render of the template named <paramref name="component"/>: the service of type
    /// <typeparamref name="TImplementation"/> registered under that key gives it through
    /// <paramref name="templateImplementation"/>; without one the default render is used.
    /// </summary>
    public virtual RenderFragment<TModel> CustomRender<TModel, TImplementation>(string component, Func<FrontComponentBase, TImplementation, RenderFragment<TModel>> templateImplementation, RenderFragment<TModel> defaultRender)
    {
        if (string.IsNullOrEmpty(component) || serviceProvider is not IKeyedServiceProvider keyed) return defaultRender;
        if (keyed.GetKeyedService(typeof(TImplementation), component) is not TImplementation template) return defaultRender;
        return templateImplementation(this, template) ?? defaultRender;
    }

    #endregion

    #region Labels

    /// <summary>The stored text of the front label <paramref name="key"/> of the site, else <paramref name="defaultText"/>, as markup.</summary>
    public MarkupString Label(string key, string defaultText = null)
        => new(RawLabelString(key, defaultText));

    /// <summary>The stored text of the front label; the key itself is the default text when none is given.</summary>
    public string RawLabelString(string key, string defaultText = null)
        => editableService.LabelValue(key, defaultText ?? key, site?.FullName, "front");

    #endregion

    public virtual void Dispose()
    {
        persistingSubscription?.Dispose();
        persistingSubscription = null;
    }
}

/// <summary>A front component whose settings are a module config.</summary>
public interface IFrontComponentConfig
{
    IModuleConfig Config { get; }
}

/// <summary>A component that can be rendered in place of a module's content (named by the config's ContentComponent).</summary>
public interface IDevComponentContent
{
}

/// <summary>A content component; it gets the module's model as the Model parameter.</summary>
public interface IDevComponentContent<TModel> : IDevComponentContent
{
    TModel Model { get; set; }
}

/// <summary>A content component that also gets the module key.</summary>
public interface IModuleContent
{
    string ModuleKey { get; set; }
}

/// <summary>A template of a module's whole content.</summary>
public interface IDevComponentTemplateContent<TModel>
{
    RenderFragment<TModel> TemplateContentRender(FrontComponentBase component);
}

/// <summary>A template of one item of a module's list.</summary>
public interface IDevComponentTemplateItem<TModel>
{
    RenderFragment<TModel> TemplateItemRender(FrontComponentBase component);
}

/// <summary>A template of a module's detail.</summary>
public interface IDevComponentTemplateDetail<TModel>
{
    RenderFragment<TModel> TemplateDetailRender(FrontComponentBase component);
}
