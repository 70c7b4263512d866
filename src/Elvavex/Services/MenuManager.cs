/*
 * Finds a site's pages that no menu entry points to. It collects the distinct, non-empty Page
 * values of every Menu in the site's repository, using "base" when the site or its repository is
 * null. It then removes those pages from the site's pages.
 */
using Elvavex.Contents;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.WebModules.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Elvavex.Web.Models;


namespace Elvavex.Services;

public class MenuManager
{
    private IPageManager pageManager;

    public MenuManager(IPageManager pageManager)
    {
        this.pageManager = pageManager;
    }

    public IEnumerable<Page> GetPagesWithoutMenu(Site site, bool onlyAdminEditable = true)
    {
        HashSet<string> pages;
        string repoName = site?.Repository ?? "base";
        using (var ctxMenu = RepositoryDbContext.Create(repoName))
        {
            pages = ctxMenu.Set<Menu>().Where(it => !string.IsNullOrEmpty(it.Page)).Select(it => it.Page).Distinct().ToHashSet();
        }
        // Root pages are always excluded. With onlyAdminEditable, the default, only Admin-type
        // pages remain.
        IEnumerable<Page> result = pageManager.All(new Page(site, "*")).Where(it => !pages.Contains(it.FullName) && !it.IsRootPage);
        if (onlyAdminEditable)
            result = result.Where(it => it.PageType == PageType.Admin);
        return result;
    }
}
