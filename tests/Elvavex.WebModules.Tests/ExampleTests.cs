using Bunit;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Example;
using Elvavex.WebModules.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.WebModules.Tests;

public class ExampleTests
{
    [Fact]
    public void Example_start_sets_up_the_seeded_page_items_and_renders_one_through_its_key_service()
    {
        using var ctx = new ComponentHost();
        SiteSetup.CopySeed(Path.Combine(AppContext.BaseDirectory, "Seed"), Elvavex.Environment.Current.DataFolder);
        SiteSetup.InitPageItems(ctx.Services);

        var pages = ctx.Services.GetRequiredService<IPageManager>();
        var site = new Site("base").AsActual();
        var list = pages.AllPages(site).Single(it => it.FullName == "clanky");
        var item = list.DynamicItems.Single(it => it.TypeName == "Articles");
        Assert.Equal("Articles-clanky", item.Parameters.GetValue<string>("ModuleKey"));
        var config = new ArticleConfig { SiteName = "base", ModuleKey = "Articles-clanky" }.AsActual();
        Assert.NotNull(config);
        var detail = pages.AllPages(site).Single(it => it.FullName == "clanky/article-detail");
        Assert.Equal("#{UserKey}", detail.RouteUrl);
        Assert.Equal(new[] { "ArticleDetail", "Gallery" }, detail.DynamicItems.Select(it => it.TypeName));

        new Article { FolderName = config.FolderName, Title = "První článek", Perex = "Úvod", Date = DateTime.Now.AddDays(-1), ExposeDate = DateTime.Now.AddDays(-1) }.Save();
        var service = ctx.Services.GetServices<IPageItemKeyService>().Single(it => it._DependencyKey == item.TypeName);
        var cut = ctx.Render(service.Render(item));
        Assert.Contains("První článek", cut.Markup);
        Assert.Contains("/clanky/prvni-clanek", cut.Markup);
    }
}
