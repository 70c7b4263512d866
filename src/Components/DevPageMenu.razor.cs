/*
 * Renders the site's top-level pages as a flat, editable list of links, ordered by MenuIndex.
 * OnParametersSetAsync reloads the list from the page manager on every parameter change.
 * BuildRenderTree then writes one li per page, with an edit menu, a link to the page URL and a
 * highlight for the page being viewed.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Components
{
    public class DevPageMenu: FrontComponentBase
    {
        [Inject]
        private IPageManager pageManager { get; set; } = null;

        /// <summary>
        /// Assigned at the start of OnParametersSetAsync, before its first await, so the list is
        /// filled before each render that follows a parameter change.
        /// </summary>
        private IEnumerable<Page> pages;


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "dev-component");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", GetEditClasses());
            __builder.AddContent(4, ComponentMenu());
            __builder.AddMarkupContent(5, "\r\n        ");
            __builder.OpenElement(6, "ul");
            if (!pages.Any())
            {
                __builder.AddMarkupContent(7, "<li>Nebyla nalezena žádná položka menu.</li>");
            }
            else
            {
                foreach (var p in pages)
                {
                    __builder.OpenElement(8, "li");
                    // Unlike DevMenu, "selected" here matches only the exact page being viewed,
                    // not its ancestors.
                    __builder.AddAttribute(9, "class", $" menu-item-{p.FullName.FormatAsClassname()} {(p.FullName == this.page?.FullName ? "selected" : "")} edit-hover");
                    __builder.AddContent(10, EditMenu(()=> editPersistable(p, "Upravit položku menu")));
                    __builder.AddMarkupContent(11, "\r\n\r\n                        ");
                    __builder.OpenElement(12, "a");
                    __builder.AddAttribute(13, "href", PageHelper.GetPageUrl(p));
                    // Falls back to the page Name when PageTitle is null or empty.
                    __builder.AddContent(14, string.IsNullOrEmpty(p.PageTitle) ? p.Name : p.PageTitle);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            // Closes the ul, then the inner edit div, then the outer dev-component div.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Only pages whose Parent is null are listed. ToList materializes the query once, so
            // each render does not re-run it.
            pages = pageManager.AllPages(site).Where(it => it.Parent == null).OrderBy(it=>it.MenuIndex).ToList();
            await base.OnParametersSetAsync();
        }
    }
}
