/*
 * Renders an editable navigation menu from stored Menu records, with an optional nested submenu
 * for each item. OnInitializedAsync sets the edit labels and falls back to the "Menus~Main" folder
 * when the config is a dummy, then asks for a render. BuildRenderTree passes menuModel to
 * renderComponent. renderComponent shows a loading placeholder until StateLoaded, then lists the
 * top-level items. Each top-level item goes through renderItem, which resolves its link, marks it
 * as selected or current, and recurses into its children when CascadingMenu is set.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Helpers;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Components
{
    public class DevMenu : FrontComponentContentBase<MenuConfig, Menu>
    {
        /// <summary>
        /// When false, only items with an empty ParentUUID are rendered and no child queries run.
        /// </summary>
        [Parameter]
        public bool CascadingMenu { get; set; }

        protected Models.MenuModel menuModel;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddContent(0, renderComponent()(menuModel));
        }

        protected override async Task OnInitializedAsync()
        {
            // The setup runs inside the scope returned by withoutRender. The explicit
            // StateHasChanged after the scope ends requests a render once the titles and folder
            // are in place.
            using (withoutRender())
            {
                await base.OnInitializedAsync();
                this.EditTitle = "Položka menu";
                this.menuTitle = "Menu";
                this.AllowList = true;
                // A dummy config has no folder of its own, so the component reads the main menu
                // folder.
                if (Config.IsDummy)
                {
                    Config.FolderName = $"Menus~Main";
                }
            }
            await InvokeAsync(StateHasChanged);
        }

        protected virtual RenderFragment renderItem(Menu item, int level)
        {
            // The item's own Url is the link unless a linked Page resolves, in which case the page
            // URL replaces it.
            var url = item.Url;
            var selected = false;
            var current = false;
            if (!string.IsNullOrEmpty(item.Page))
            {
                var page = new Web.Models.Page(site, item.Page).AsActual();
                if (page != null)
                {
                    url = page == null ? "#page-not-found" : page.GetPageUrl(site);
                    if (page != null)
                    {
                        // Walks up from the page being viewed through its parents. Example:
                        // viewing A/B/C with an item linked to A gives selected but not current,
                        // while an item linked to C gives both.
                        var folder = this.page;
                        if (page.FullName == folder?.FullName)
                            current = true;
                        while (folder != null)
                        {
                            if (page.FullName == folder.FullName)
                            {
                                selected = true;
                                break;
                            }
                            folder = folder?.Parent?.AsActual();
                        }
                    }
                }
            }

            return __builder =>
            {
                __builder.AddMarkupContent(1, "\r\n        ");
                __builder.OpenElement(2, "li");
                __builder.AddAttribute(3, "class", $"{GetItemClass(item, -1, "menu-")} edit-hover {(selected ? "menu-item-selected" : "")}  {(current ? "menu-item-current" : "")}");
                // Keying by UUID lets the diff match items across renders even though every li
                // reuses the same sequence numbers.
                __builder.SetKey(item.UUID);
                __builder.AddContent(4, EditItemMenu(item));
                __builder.AddMarkupContent(5, "\r\n            ");
                __builder.OpenElement(6, "a");
                __builder.AddAttribute(7, "href", url);
                __builder.AddAttribute(8, "target", item.Target);
                __builder.OpenElement(9, "span");
                __builder.AddContent(10, item.Title);
                __builder.CloseElement();
                __builder.CloseElement();
                if (CascadingMenu)
                {
                    // Children are fetched synchronously while the fragment renders, one query per
                    // item, and the method recurses with level + 1, so depth follows the stored
                    // ParentUUID links.
                    var children = getData((ctx, q) => q.Where(it => it.ParentUUID == item.UUID)).Result;
                    // Items without children get no empty ul.
                    if (children.Any())
                    {
                        __builder.OpenElement(11, "ul");
                        __builder.AddAttribute(12, "class", $"submenu menu-level-{level + 1}");
                        foreach (var child in children)
                        {
                            __builder.AddContent(13, renderItem(child, level + 1));
                        }
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(14, "\r\n    ");
            };
        }

        protected virtual RenderFragment<Models.MenuModel> renderComponent() => model => __builder =>
        {
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "dev-component");
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", GetEditClasses());
            __builder.AddContent(19, ComponentMenu());
            if (StateLoaded)
            {
                // Top-level items are those whose ParentUUID is null or empty. Their children are
                // reached only through renderItem.
                var items = getData((ctx, q) => q.Where(it => string.IsNullOrEmpty(it.ParentUUID))).Result.ToList();

                __builder.OpenElement(20, "ul");
                __builder.AddAttribute(21, "class", "menu menu-level-0");
                // An empty result still renders the ul with a single placeholder li.
                if (!items.Any())
                {
                    __builder.AddMarkupContent(22, "<li>Nebyla nalezena žádná položka menu.</li>");
                }
                foreach (var item in items)
                {
                    __builder.AddContent(23, renderItem(item, 0));
                }
                __builder.CloseElement();
            }
            else
            {
                __builder.AddContent(24, ComponentLoading());
            }
            __builder.CloseElement();
            __builder.CloseElement();
        };
    }
}
