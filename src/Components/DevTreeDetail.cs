/*
 * Renders the detail page of one tree node, or the list of top-level nodes when no current node is
 * set. Initialization adjusts the inherited list settings after base setup. It then either reports
 * a 404 or applies SEO, navigation and parent-content registration for the current node, and ends
 * with one explicit render. RenderComponent assigns itemRenderer and returns the fragment that
 * builds the detail markup and uses itemRenderer for child or root items.
 */
using System.Diagnostics.CodeAnalysis;
using Elvavex.Config;
using Elvavex.Web.Components;
using Elvavex.Web.Models.Mvc;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.WebModules.Components;

public class DevTreeDetail : DevTree, IDevComponentContent<TreeModel> {
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The page body comes from passing Model and RenderComponent to the inherited
        // RenderContent.
        __builder.AddContent(0, RenderContent<TreeModel>(Model, RenderComponent, null));
    }

    /// <summary>
    /// When true, the detail view also lists the current node's children; it defaults to off, so
    /// only the node itself is shown.
    /// </summary>
    [Parameter]
    public Boolean RenderSubTree { get; set; } = false;

    protected override async Task OnInitializedAsync() {
        // Everything inside the withoutRender() scope runs before the single explicit
        // StateHasChanged at the end of the method.
        using(withoutRender()) {
            await base.OnInitializedAsync();

            // These are set after base initialization so they override whatever the base assigned.
            AllowList = false;
            AllowAdd = true;
            MaxLevel = 1;

            // A null current node means the route matched nothing, so the UserKey route value is
            // read only to name it in the 404 message.
            if(Model.Current == null) {
                var userKey = frontRequestInfoService.GetRouteValue<String>("UserKey");
                contextService.NotFound404($"Kategorie '{userKey}' nebyla nalezena.");
            }
            else {
                await frontHtmlService.SetSeoForModel<Models.Tree>(Model.Current, site, Config, SeoSetType.PageByContent);
                await Config.AddNavigation(navigationService, site, Model.Current);
                
                // Records the current node's UUID as the parent content for this config's UUID.
                moduleManager.SetParentContentUUID(Config.UUID, Model.Current.UUID);
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    public override RenderFragment RenderComponent(TreeModel model) {
        // itemRenderer prefers a template's TemplateItemRender and falls back to RenderItem; it is
        // assigned before the fragment is returned because both item loops below call it.
        itemRenderer = customRender<Tree, IDevComponentTemplateItem<Tree>>((c,t) => t.TemplateItemRender(c), RenderItem);
        return (RenderTreeBuilder __builder2) => {
            __builder2.OpenElement(1, "div");
            if(model.Current != null) {
                __builder2.OpenElement(2, "div");
                // Adds image-empty only when Image is null or empty, the same test that skips the
                // image block below.
                __builder2.AddAttribute(3, "class", "kategorie-detail edit-hover " + (String.IsNullOrEmpty(model.Current.Image) ? "image-empty" : ""));
                __builder2.AddContent(4, EditItemMenu(model.Current));
                if(!String.IsNullOrEmpty(model.Current.Image)) {
                    __builder2.OpenElement(5, "div");
                    __builder2.AddAttribute(6, "class", "kategorie-detail-img");
                    __builder2.AddContent(7, Image(model.Current));
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(8, "div");
                __builder2.AddAttribute(9, "class", "tree-detail-txt");
                __builder2.OpenElement(10, "h1");
                __builder2.AddAttribute(11, "class", "title");
                __builder2.AddContent(12, model.Current.Title);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(13, "\r\n                    ");
                __builder2.OpenElement(14, "div");
                __builder2.AddAttribute(15, "class", "text");
                __builder2.AddContent(16, (MarkupString)model.Current.Text);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(17, "\r\n                    ");
                __builder2.OpenElement(18, "a");
                __builder2.AddAttribute(19, "href", "https://www.facebook.com/sharer/sharer.php?u=" + rawUrl);
                __builder2.AddAttribute(20, "target", "_blank");
                __builder2.AddAttribute(21, "class", "share");
                __builder2.AddMarkupContent(22, "Sdílet na Facebook");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(23, "\r\n                <div class=\"cl\"></div>");
                __builder2.CloseElement();

                // Children are listed only when RenderSubTree is set and GetSubItems returns at
                // least one item, so no empty list is emitted.
                if(RenderSubTree) {
                    var subCats = GetSubItems(model.Current);
                    if(subCats.Any()) {
                        __builder2.OpenElement(24, "div");
                        __builder2.AddAttribute(25, "class", "tree-subitems");
                        __builder2.OpenElement(26, "ul");
                        foreach(var subItem in subCats)
                        {
                            // Every child reuses sequence 27, because Blazor sequence numbers
                            // identify a source position and a loop repeats the same one.
                            __builder2.AddContent(27, itemRenderer(subItem));
                        }
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
            } else {

                // Without a current node, GetSubItems(null) supplies the top-level items.
                var items = GetSubItems(null);
                if(!items.Any()) {
                    __builder2.AddMarkupContent(28, "<div class=\"no-items\">Nebyla nalezena žádná kategorie.</div>");
                }
                else
                {
                    __builder2.OpenElement(29, "div");
                    __builder2.AddAttribute(30, "class", "tree-subitems tree-root-items");
                    foreach (var item in items)
                    {
                        __builder2.AddContent(31, itemRenderer(item));
                    }
                    __builder2.CloseElement();
                }

            }
            __builder2.CloseElement();
            __builder2.AddMarkupContent(32, "\r\n");
        };
    }

    /// <summary>
    /// Detail content goes through a template's TemplateDetailRender when one applies, otherwise
    /// through the given render fragment.
    /// </summary>
    protected override RenderFragment<TModel> getCustomContentRender<TModel>(RenderFragment<TModel> render) {
        return customRender<TModel, IDevComponentTemplateDetail<TModel>>((c,t) => t.TemplateDetailRender(c), render);
    }

}
