/*
 * Extends subpage creation so that each new subpage group gets a menu. After the base creates the
 * page, the module key is read from the page layout. If no MenuConfig exists yet for that site and
 * key, one is saved, using its own "Menus~" folder and ascending Sequence order. A first Menu
 * entry linking to the page is saved with it.
 */
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.Extensions.Caching.Memory;
using System.Data.Common;
using System.Linq.Expressions;
using System.Text.Json;

namespace Elvavex.WebModules.Services;

public class ModulePageManager : Web.PageManager
{
    public ModulePageManager(ConfigSerializer serializer, ConfigPaths cfgPath, IMemoryCache cache, IPersistableService<Layout> layoutService) : base(serializer, cfgPath, cache, layoutService)
    {
    }

    public override Page CreateSubPages(Page dummy)
    {
        var result = base.CreateSubPages(dummy);
        if (result != null)
        {
            var site = new Site(result.SiteName).AsActual();
            // The layout must start with SubPageLayoutPrefix, and the rest is the module key. For
            // example, prefix "Sub_" with layout "Sub_news" gives the key "news".
            var moduleKey = result.Layout.Substring(PageManager.SubPageLayoutPrefix.Length);
            var ctxMenuConfigTmp = new MenuConfig() { SiteName = result.SiteName, ModuleKey = moduleKey };
            var ctxMenuConfig = ctxMenuConfigTmp.AsActual();
            if (ctxMenuConfig == null)
            {
                ctxMenuConfig = ctxMenuConfigTmp;
                ctxMenuConfig.NewPageLayout = result.Layout;
                ctxMenuConfig.RootPage = result.FullName;
                ctxMenuConfig.RepositoryName = site?.Repository ?? "base";
                ctxMenuConfig.FolderName = "Menus~" + moduleKey;
                ctxMenuConfig.Orders ??= new ();
                ctxMenuConfig.Orders.Add(new ListOrderConfigItem() { Property = nameof(Menu.Sequence), Ascending = true });
                ctxMenuConfig.Save<MenuConfig>();

                var newMenu = new Menu() { Repository = ctxMenuConfig.RepositoryName, FolderName = ctxMenuConfig.FolderName, Title = result.PageTitle, Page = result.FullName, Sequence = 0 };
                newMenu.Save<Menu>();
            }
        }
        return result;
    }
}
