/*
 * Adds a sitemap entry for each published article of every article module on the site that has a
 * detail view. For each such config it queries the repository chosen from the config's
 * RepositoryName and the site's repository, limited to the config's folder. It builds each
 * article's URL in lowercase and trimmed, and skips URLs that are empty or already listed.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Sitemap;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using System;
using System.Linq;

namespace Elvavex.WebModules.Services;

public class ArticleSitemapService : ISitemapItemService
{
    private ModuleManager moduleManager;

    public ArticleSitemapService(ModuleManager moduleManager)
    {
        this.moduleManager = moduleManager;
    }

    public virtual void UpdateSitemap(SitemapModel sitemap)
    {
        if (sitemap.Site == null) return;

        var moduleConfigs = moduleManager.All(sitemap.Site.FullName).Where(it => it is ArticleConfig)
            .Cast<ArticleConfig>().Where(it => it.HasDetail);

        moduleConfigs.ToList().ForEach(it =>
        {
            addByConfig(sitemap, it);
        });
    }

    protected virtual void addByConfig(SitemapModel sitemap, ArticleConfig moduleConfig)
    {
        using var ctx = RepositoryDbContext.Create((moduleConfig.RepositoryName).IsNullOrEmpty(sitemap.Site.Repository, true));
        var arts = ctx.Set<Models.Article>().Where(it => it.Published && it.FolderName == moduleConfig.FolderName);
        foreach (var item in arts)
        {
            var url = moduleConfig.GetUrl(item, sitemap.Site).ToString().ToLower().Trim();
            if (!url.IsNullOrEmpty(true))
            {
                // The duplicate check scans the whole list. When several articles or modules share
                // a URL, only the first entry and its modification time are kept.
                if (!sitemap.SitemapItems.Any(it => it.Url == url))
                {
                    sitemap.AddSitemapItem(new SitemapItemModel() { Url = url, LastModified = item.UtcLastModificationDate.ToLocalTime() });
                }
            }
        }
    }
}
