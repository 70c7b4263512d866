using Elvavex.Config;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Services.DynamicPage;

namespace Elvavex.WebModules.Example;

/// <summary>The CMS's part at start: seed data, and set-up of page items not set up yet.</summary>
public static class SiteSetup
{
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
}
