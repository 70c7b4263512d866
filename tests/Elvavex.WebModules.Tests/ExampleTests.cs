/*
 * Checks what the example site's startup leaves behind and that the seeded site works end to end:
 * its pages and their items, the main menu, the contact form, the forms admin page and the product
 * dialog. Each test builds its own ComponentHost and calls start before anything else, because the
 * page lookups, configs and menu items it asserts on come from the seed. Components are then
 * rendered with bUnit, and the tests assert on markup, on content read back from the repository,
 * or on mails captured by TestHost. The helper page finds a page of the "base" site by full name,
 * and pick chooses a select option by its visible text.
 */
using Bunit;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Example;
using Elvavex.WebModules.Example.Components.Admin;
using Elvavex.WebModules.Example.Components.Pages;
using Elvavex.WebModules.Example.Contents;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.WebModules.Tests;

public class ExampleTests
{
    /// <summary>
    /// The seed folder is resolved next to the test binaries, so the Seed directory has to be
    /// copied to the build output for start and the menu reseeding test to find it.
    /// </summary>
    static readonly string seed = Path.Combine(AppContext.BaseDirectory, "Seed");

    /// <summary>What the example's Program does at start.</summary>
    static void start(ComponentHost ctx)
    {
        // The seed is copied into the data folder of the current environment, but the menu is
        // seeded from the JSON in the seed folder itself, not from the copy.
        SiteSetup.CopySeed(seed, Elvavex.Environment.Current.DataFolder);
        SiteSetup.SeedMenu(Path.Combine(seed, "base", "MainMenu.json"));
        SiteSetup.InitPageItems(ctx.Services);
    }

    /// <summary>
    /// Full names include the parent path, for example "clanky/article-detail". Single throws if
    /// the seed has no page of that name or has several, so a broken seed fails the test here
    /// rather than later.
    /// </summary>
    static Page page(ComponentHost ctx, string name)
        => ctx.Services.GetRequiredService<IPageManager>().AllPages(new Site("base").AsActual()).Single(it => it.FullName == name);

    /// <summary>
    /// Looks up the option by its exact text, reads its value attribute and fires a change on the
    /// select with that value. Single throws when no option or more than one option carries the
    /// text.
    /// </summary>
    static void pick<T>(IRenderedComponent<T> cut, string select, string option) where T : IComponent
        => cut.Find(select).Change(cut.FindAll(select + " option").Single(it => it.TextContent == option).GetAttribute("value"));

    [Fact]
    public void Example_start_sets_up_the_seeded_page_items_and_renders_one_through_its_key_service()
    {
        using var ctx = new ComponentHost();
        start(ctx);

        var list = page(ctx, "clanky");
        // The seeded list page must hold exactly one Articles item, and its ModuleKey parameter
        // names the ArticleConfig that is loaded next.
        var articles = list.DynamicItems.Single(it => it.TypeName == "Articles");
        Assert.Equal("Articles-clanky", articles.Parameters.GetValue<string>("ModuleKey"));
        // AsActual loads the stored config for this site and key, and its FolderName is where the
        // article below is saved.
        var config = new ArticleConfig { SiteName = "base", ModuleKey = "Articles-clanky" }.AsActual();
        Assert.NotNull(config);
        var detail = page(ctx, "clanky/article-detail");
        // The detail page is routed by the article's UserKey and holds an ArticleDetail item
        // followed by a Gallery item, in that order.
        Assert.Equal("#{UserKey}", detail.RouteUrl);
        Assert.Equal(new[] { "ArticleDetail", "Gallery" }, detail.DynamicItems.Select(it => it.TypeName));

        // Date and ExposeDate are set one day back so the article already counts as published when
        // the list renders.
        new Article { FolderName = config.FolderName, Title = "První článek", Perex = "Úvod", Date = DateTime.Now.AddDays(-1), ExposeDate = DateTime.Now.AddDays(-1) }.Save();
        var cut = ctx.Render(FrontTests.fragment(ctx, articles));
        Assert.Contains("První článek", cut.Markup);
        // The link is the list page's path followed by a key made from the title without
        // diacritics, as this assertion shows.
        Assert.Contains("/clanky/prvni-clanek", cut.Markup);
    }

    [Fact]
    public void Example_start_fills_the_empty_main_menu_with_the_seed_pages_and_a_submenu()
    {
        using var ctx = new ComponentHost();
        start(ctx);
        // Seeding a second time must not duplicate anything: the next assertion still expects
        // exactly four top-level links.
        SiteSetup.SeedMenu(Path.Combine(seed, "base", "MainMenu.json"));
        // Making the gallery page current is what drives the current and selected classes checked
        // below.
        ctx.Services.GetRequiredService<FrontRequestInfoService>().GetState().Page = page(ctx, "galerie");

        var menu = ctx.Render<DevMenu>(p => p.Add(it => it.ModuleKey, "main").Add(it => it.CascadingMenu, true));
        Assert.Equal(new[] { "/", "/clanky", "/galerie", "/kontakt" }, menu.FindAll("ul.menu-level-0 > li > a").Select(it => it.GetAttribute("href")));
        Assert.Equal("/galerie", menu.Find("ul.menu-level-0 > li > ul.submenu > li > a").GetAttribute("href"));
        // The gallery appears twice, once at the top level and once in the submenu, and both links
        // must carry both the current and the selected class.
        Assert.Equal(2, menu.FindAll("li.menu-item-current.menu-item-selected > a[href='/galerie']").Count);
    }

    [Fact]
    public void Example_contact_form_mails_each_post_by_the_seed_mail_config()
    {
        using var ctx = new ComponentHost(url: "http://localhost/kontakt");
        start(ctx);

        var form = ctx.Render(FrontTests.fragment(ctx, page(ctx, "kontakt").DynamicItems.Single(it => it.TypeName == "Form")));
        form.Find(".form-name input").Change("Jan");
        form.Find(".form-phone input").Change("601 123 456");
        form.Find("form").Submit();
        // Exactly one mail is captured for the single post, addressed by the mail config that came
        // with the seed.
        Assert.Contains("To: info@example.test", Assert.Single(TestHost.Mails()));
    }

    [Fact]
    public void Example_forms_admin_page_lists_posts_newest_first_and_changes_a_state_with_mails_for_the_administrator()
    {
        // Registers a HostSettings singleton for the site "base" in place of the host's own.
        using var ctx = new ComponentHost(services: s => s.AddSingleton(new HostSettings("base", true, false)));
        start(ctx);
        // New posts start in the state "New". Only the "Done" state names a mail config, so moving
        // a post there is what sends the mail.
        new StateConfig { SiteName = "base", ModuleKey = "orders", InitialState = "New", States = [new State { Name = "New" }, new State { Name = "Done", MailConfigsUUIDs = ["kontakt"] }] }.Save();
        var form = new FormPostedConfig { SiteName = "base", ModuleKey = "Form-kontakt" }.AsActual();
        // Links the form's config to the state config saved above through this UUID.
        form.StateConfigUUID = "StateConfig.orders";
        form.Save();
        // The creation dates are two days and one day back, so the newest-first list shows the
        // second post above the first.
        new FormPosted { FolderName = form.FolderName, Name = "Jan", State = "New", UtcCreationDate = DateTime.UtcNow.AddDays(-2) }.Save();
        var eva = new FormPosted { FolderName = form.FolderName, Name = "Eva", State = "New", UtcCreationDate = DateTime.UtcNow.AddDays(-1) };
        eva.Save();

        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/admin/forms/Form-kontakt");
        var admin = ctx.Render<FrontPage>();
        // The second column of each row holds the poster's name, and its order shows the newest
        // post first.
        Assert.Equal(new[] { "Eva", "Jan" }, admin.FindAll(".admin-list tr td:nth-child(2)").Select(it => it.TextContent));
        // The first edit button belongs to the top row, which is the newest post.
        admin.Find(".admin-list button.edit").Click();
        admin.Find(".editable-field-state select").Change("Done");
        // The state change is stored and its mail sent as soon as this modal button confirms it,
        // before the dialog's own save button is clicked. The next two assertions check exactly
        // that.
        admin.FindAll(".modal-footer button").Single(it => it.TextContent == "Ano").Click();
        Assert.Equal("Done", eva.AsActual().State);
        Assert.Single(TestHost.Mails());
        admin.FindAll(".modal-footer button").Single(it => it.TextContent == "Uložit").Click();
        Assert.Equal("Done", admin.Find(".admin-list td.state").TextContent);

        // Resolving the admin URL against the contact page alone gives NotFound, so that path is
        // not served as a front page.
        Assert.Equal(FrontView.NotFound, FrontRoute.Resolve("/admin/forms/Form-kontakt", [page(ctx, "kontakt")]).View);
    }

    [Fact]
    public void Example_product_dialog_keeps_its_parameter_values_and_categories_after_a_reload()
    {
        using var ctx = new ComponentHost(admin: true, services: s => s.AddSiteContents());
        start(ctx);
        // Builds the category tree "Obuv > Boty" and a separate root "Hry" in the
        // "Trees~categories" folder. The dialog labels a child as "parent / child".
        var shoes = new Tree { FolderName = "Trees~categories", Title = "Obuv" };
        shoes.Save();
        new Tree { FolderName = "Trees~categories", Title = "Boty", ParentTreeUUID = shoes.UUID }.Save();
        new Tree { FolderName = "Trees~categories", Title = "Hry" }.Save();
        // A selection parameter with two values, one per line, and a number parameter with a unit.
        new Parameter { Title = "Barva", TypeEnumValue = ParameterType.Selection, Values = "červená\nmodrá" }.Save();
        new Parameter { Title = "Hmotnost", TypeEnumValue = ParameterType.Number, Unit = "kg" }.Save();
        var modal = ctx.Render<ModalHost>();

        ctx.Render<ProductsAdmin>().Find(".admin-list-product button.add").Click();
        modal.Find(".editable-field-title input").Change("Stůl");
        pick(modal, ".parameter-items select", "Barva");
        // Ticks the second selection value. The reloaded dialog must show only that box checked.
        modal.FindAll(".param-value-selection input")[1].Change(true);
        pick(modal, ".parameter-items select", "Hmotnost");
        modal.Find("td.value input[type=text]").Change("12");
        // After both parameters are added, the picker no longer offers "Barva".
        Assert.Equal(new[] { "přidat parametr", "Hmotnost" }, modal.FindAll(".parameter-items select option").Select(it => it.TextContent));
        Assert.Contains("<td>kg</td>", modal.Markup);
        pick(modal, ".add-category select", "Obuv / Boty");
        pick(modal, ".add-category select", "Obuv");
        // Once "Obuv / Boty" and "Obuv" are added, only "Hry" is left to pick.
        Assert.Equal(new[] { "přidat kategorii", "Hry" }, modal.FindAll(".add-category option").Select(it => it.TextContent));
        modal.FindAll(".modal-footer button").Single(it => it.TextContent == "Uložit").Click();

        // Renders the admin list again and opens the saved product, so the dialog is filled from
        // stored data rather than from the previous dialog's state.
        ctx.Render<ProductsAdmin>().Find(".admin-list-product button.edit").Click();
        Assert.Equal(new[] { false, true }, modal.FindAll(".param-value-selection input").Select(it => it.HasAttribute("checked")));
        Assert.Equal("12", modal.Find("td.value input[type=text]").GetAttribute("value"));
        Assert.Equal(new[] { "Obuv", "Obuv / Boty" }, modal.FindAll(".category-item span").Select(it => it.TextContent));
        // Index 1 is "Obuv / Boty" in the category list, going by the order asserted just above.
        // The next line removes the second parameter row.
        modal.FindAll(".remove-multicategory")[1].Click();
        modal.FindAll(".remove-parameter")[1].Click();
        modal.FindAll(".modal-footer button").Single(it => it.TextContent == "Uložit").Click();

        // Reads the product straight from the repository database, so the assertions test what was
        // stored and not what the UI shows.
        using var db = RepositoryDbContext.Create("base");
        var product = db.Set<Product>().Single();
        Assert.Equal("Stůl", product.Title);
        // (adding a selection parameter also stores an empty value; the ticked ones are those with a value)
        Assert.Equal(new[] { "modrá" }, product.Parameters.Select(it => it.Value).OfType<string>());
        // Only "Obuv" is left under the "multicategory" relation after the second category was
        // removed.
        Assert.Equal(new[] { "Obuv" }, db.GetCategories<ContentBase, Tree>(product, "multicategory").Select(it => it.Title));
    }
}
