/*
 * Tests of the module layer, each run on a fresh TestHost that the class disposes. They cover
 * configs saved per site, listed and found by a UUID built from type name and ModuleKey, and
 * ordering lists that compare by content and position. They also cover ConfigModuleDataService
 * loading a config's folder sorted and filtered, and Tree collecting its descendants. Data is
 * saved through each object's Save() and read back through services taken from the host, and the
 * expected counts assume every host starts empty.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;

namespace Elvavex.WebModules.Tests;

public class ModuleTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every fact and disposes it afterwards, so each fact gets its
    /// own host.
    /// </summary>
    readonly TestHost host = new();
    public void Dispose() => host.Dispose();

    [Fact]
    public void ModuleManager_lists_the_configs_of_a_site_and_finds_one_by_uuid()
    {
        new ArticleConfig { SiteName = "base", ModuleKey = "news", MenuTitle = "Novinky" }.Save();
        new GalleryConfig { SiteName = "base", ModuleKey = "photos" }.Save();
        // Saved under site "other", so All("base") must leave it out.
        new ArticleConfig { SiteName = "other", ModuleKey = "elsewhere" }.Save();
        var manager = host.Get<ModuleManager>();

        // The UUIDs follow TypeName.ModuleKey; sorting makes the check independent of the order
        // All returns.
        Assert.Equal(new[] { "ArticleConfig.news", "GalleryConfig.photos" }, manager.All("base").Select(it => it.UUID).OrderBy(it => it));
        var found = Assert.IsType<ArticleConfig>(manager.GetModuleTargetConfig("ArticleConfig.news", "base"));
        Assert.Equal("Novinky", found.MenuTitle);
        Assert.Equal("news", found.ModuleKey);
    }

    [Fact]
    public void ModuleConfig_uuid_is_made_of_type_and_key_and_gives_the_key_back()
    {
        var config = new BannerConfig { ModuleKey = "top" };
        Assert.Equal("BannerConfig.top", config.UUID);
        // Setting UUID parses it back: the part after the type prefix and dot becomes ModuleKey.
        config.UUID = "BannerConfig.side";
        Assert.Equal("side", config.ModuleKey);

        config.SiteName = "base";
        config.Save();
        // AsActual finds the stored copy by SiteName and ModuleKey, and gives null when nothing
        // was saved under that key.
        var loaded = new BannerConfig { SiteName = "base", ModuleKey = "side" }.AsActual();
        Assert.NotNull(loaded);
        Assert.False(loaded.IsDummy);
        Assert.Equal("BannerConfig.side", loaded.UUID);
        Assert.Null(new BannerConfig { SiteName = "base", ModuleKey = "none" }.AsActual());
    }

    [Fact]
    public void ListOrderConfigItems_are_equal_by_items_and_their_order()
    {
        ListOrderConfigItems list(params (string p, bool a)[] items)
        {
            var result = new ListOrderConfigItems();
            result.AddRange(items.Select(it => new ListOrderConfigItem { Property = it.p, Ascending = it.a }));
            return result;
        }
        Assert.Equal(list(("Date", false), ("Title", true)), list(("Date", false), ("Title", true)));
        // The same pairs in swapped order, or a pair with flipped direction, count as different.
        Assert.NotEqual(list(("Date", false), ("Title", true)), list(("Title", true), ("Date", false)));
        Assert.NotEqual(list(("Date", false)), list(("Date", true)));
    }

    [Fact]
    public async Task ConfigModuleDataService_reads_the_config_folder_sorted_by_its_orders_without_invisible_items()
    {
        var config = new GalleryConfig { SiteName = "base", ModuleKey = "g", RepositoryName = "base" };
        // Rows are saved out of order and "hidden" is unpublished, so the default call must both
        // order them a, b, c and drop it.
        foreach (var (title, sequence, published) in new[] { ("c", 3, true), ("a", 1, true), ("hidden", 0, false), ("b", 2, true) })
            new GalleryImage { FolderName = config.FolderName, Title = title, Sequence = sequence, Published = published }.Save();
        // This folder differs from config.FolderName, so the image never appears.
        new GalleryImage { FolderName = "Galleries~other", Title = "other", Sequence = 0 }.Save();

        using var ctx = RepositoryDbContext.Create("base");
        var data = await host.Get<ConfigModuleDataService>().GetData<GalleryImage, GalleryConfig>(config, ctx);
        Assert.Equal(new[] { "a", "b", "c" }, data.Select(it => it.Title).ToArray());

        config.Orders = new ListOrderConfigItems { new() { Property = nameof(GalleryImage.Title), Ascending = false } };
        // Title descending plus filterVisibility: false brings "hidden" back, giving hidden, c, b,
        // a.
        var all = await host.Get<ConfigModuleDataService>().GetData<GalleryImage, GalleryConfig>(config, ctx, filterVisibility: false);
        Assert.Equal(new[] { "hidden", "c", "b", "a" }, all.Select(it => it.Title).ToArray());
    }

    [Fact]
    public void Tree_GetAllSlaves_returns_every_descendant()
    {
        var root = new Tree { Title = "Root" }; root.Save();
        var child = new Tree { Title = "Child", ParentTreeUUID = root.UUID }; child.Save();
        var grandchild = new Tree { Title = "Grandchild", ParentTreeUUID = child.UUID }; grandchild.Save();
        new Tree { Title = "Other" }.Save();

        // By default the node itself is left out and passing false adds it; "Other" has no parent,
        // so it never shows.
        Assert.Equal(new[] { "Child", "Grandchild" }, root.GetAllSlaves().Select(it => it.Title).OrderBy(it => it));
        Assert.Equal(new[] { "Child", "Grandchild", "Root" }, root.GetAllSlaves(false).Select(it => it.Title).OrderBy(it => it));
        Assert.Empty(grandchild.GetAllSlaves());
    }
}
