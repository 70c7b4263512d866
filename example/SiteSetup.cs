using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Services.DynamicPage;
using System.Text.Json;
using Elvavex.Web.Extensions;
using Elvavex.WebModules.Example.Contents;
using Elvavex.WebModules.Models;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.WebModules.Example;

/// <summary>The CMS's part at start: seed data, and set-up of page items not set up yet.</summary>
public static class SiteSetup
{
    /// <summary>The site's own content types with their editables, registered as a CMS site registers them.</summary>
    public static IServiceCollection AddSiteContents(this IServiceCollection services)
        => services.AddContentWithEditable<Product, ProductEditable>();

    /// <summary>Copies each file of the seed folder that the data folder does not hold yet.</summary>
    public static void CopySeed(string seedFolder, string dataFolder)
    {
        foreach (var file in Directory.EnumerateFiles(seedFolder, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(dataFolder, Path.GetRelativePath(seedFolder, file));
            if (File.Exists(target)) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
    }

    /// <summary>
    /// Runs <see cref="IPageItemKeyService.Init"/> on every page item without a ModuleKey, as the CMS
    /// does when an item is added to a page, and saves the pages that this changed.
    /// </summary>
    public static void InitPageItems(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        var provider = scope.ServiceProvider;
        var itemServices = provider.GetServices<IPageItemKeyService>().ToList();
        var pageManager = provider.GetRequiredService<IPageManager>();
        var serializer = provider.GetRequiredService<ConfigSerializer>();
        foreach (var site in provider.GetRequiredService<ISiteManager>().AllSites())
        {
            foreach (var page in pageManager.AllPages(site).ToList())
            {
                var before = serializer.Serialize(page);
                foreach (var item in page.DynamicItems.ToList())
                {
                    if (!string.IsNullOrEmpty(item.Parameters?.GetValueOrDefault("ModuleKey")?.ToString())) continue;
                    itemServices.FirstOrDefault(it => it._DependencyKey == item.TypeName)?.Init(page, item);
                }
                if (serializer.Serialize(page) != before) pageManager.Save(page);
            }
        }
    }

    /// <summary>
    /// Saves the menu items of the file (a JSON array of Menu items, as the CMS admin would have saved
    /// them) when their menu folder holds no item yet.
    /// </summary>
    public static void SeedMenu(string file)
    {
        var items = JsonSerializer.Deserialize<Menu[]>(File.ReadAllText(file));
        using (var db = RepositoryDbContext.Create(items[0].Repository))
            if (db.Set<Menu>().Any(it => it.FolderName == items[0].FolderName)) return;
        foreach (var item in items) item.Save();
    }

    /// <summary>
    /// Makes the ViewTree view in each site's repository, as the CMS's database gets it from the
    /// script of TreeContentBuilder: that script is SQL Server's, so here it is written for SQLite
    /// (the category parent lookup reads the view).
    /// </summary>
    public static void CreateTreeViews(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        foreach (var repository in scope.ServiceProvider.GetRequiredService<ISiteManager>().AllSites()
            .Select(it => it.Repository).Where(it => !string.IsNullOrEmpty(it)).Distinct())
        {
            using var db = RepositoryDbContext.Create(repository);
            var name = repository.Replace("\"", "\"\"");
            var sql = $"""
                CREATE VIEW IF NOT EXISTS "{name}.ViewTree" AS WITH RECURSIVE CategoryParentTree AS (
                  SELECT UUID AS RootUUID, UUID, Title AS TitlePath, IFNULL(ParentTreeUUID, '') AS ParentTreeUUID, FolderName FROM "{name}.Tree"
                  UNION ALL
                  SELECT st.RootUUID, rh.UUID, st.TitlePath || ' / ' || rh.Title, st.ParentTreeUUID, rh.FolderName
                  FROM "{name}.Tree" rh INNER JOIN CategoryParentTree st ON rh.ParentTreeUUID = st.UUID)
                SELECT * FROM CategoryParentTree
                """;
            db.Database.ExecuteSqlRaw(sql);
        }
    }
}
