/*
 * Drives the front modules (gallery, menu, tree, articles, search, popup, map, page menu and
 * forms) through bUnit inside a ComponentHost, and asserts on markup, stored content, cookies, JS
 * interop calls and captured mails. The shared helpers work as follows: all reads one content type
 * from the "base" repository ordered by Sequence; upload pushes an in-memory file through the
 * MultifileUpload component; state and get reach the request state and services; and request
 * installs a DefaultHttpContext so code runs as it would while prerendering. blog and contactForm
 * add a page with a dynamic item set up by that item's service, the way an admin adds one.
 * fragment and render then draw the item through the key service that matches its type name.
 */
using System.IO.Compression;
using Bunit;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Components;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Elvavex.WebModules.UploadLibrary;
using Elvavex.WebModules.UploadLibrary.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Rendered = Bunit.IRenderedComponent<Bunit.Rendering.ContainerFragment>;

namespace Elvavex.WebModules.Tests;

/// <summary>The front modules, rendered through the library's components and page item services.</summary>
public class FrontTests
{
    /// <summary>
    /// An upload held in memory whose file content is Text written as UTF-8. The tests pass the
    /// file name as the text, so a stored file can be checked by reading back its own name.
    /// </summary>
    record Upload(string Name, string Text) : IFileUploadInfo
    {
        public Task WriteToStreamAsync(Stream stream) => stream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(Text)).AsTask();
    }

    /// <summary>
    /// Opens and disposes a context of its own on each call and orders the rows by Sequence, so
    /// "last" means the highest sequence.
    /// </summary>
    static T[] all<T>() where T : ContentBase
    {
        using var db = RepositoryDbContext.Create("base");
        return db.Set<T>().OrderBy(it => it.Sequence).ToArray();
    }

    /// <summary>
    /// Raises OnUpload through the renderer's dispatcher with InvokeAsync, so the component handles
    /// it as it would a real event. FindComponent throws if the rendered tree holds no
    /// MultifileUpload.
    /// </summary>
    static Task upload(IRenderedComponent<IComponent> cut, string name)
        => cut.InvokeAsync(() => cut.FindComponent<MultifileUpload>().Instance.OnUpload.InvokeAsync(new Upload(name, name)));

    static FrontRequestState state(ComponentHost ctx) => ctx.Services.GetRequiredService<FrontRequestInfoService>().GetState();

    static T get<T>(ComponentHost ctx) where T : notnull => ctx.Services.GetRequiredService<T>();

    /// <summary>A request (prerendering) for the context, as the host serves the first render.</summary>
    static DefaultHttpContext request(ComponentHost ctx, string cookie = null)
    {
        var http = new DefaultHttpContext();
        // The Cookie header is set only when one is given. Returning the context lets tests read
        // the response status, the Set-Cookie headers and Items afterwards.
        if (cookie != null) http.Request.Headers.Cookie = cookie;
        get<IHttpContextAccessor>(ctx).HttpContext = http;
        return http;
    }

    [Fact]
    public async Task Gallery_upload_stores_the_photo_after_the_highest_sequence()
    {
        using var ctx = new ComponentHost(admin: true);
        new GalleryConfig { SiteName = "base", ModuleKey = "g", RepositoryName = "base" }.Save();
        // An existing image at sequence 5, so the upload is expected to get the highest sequence
        // plus one, which is 6.
        new GalleryImage { FolderName = "Galeries~default", Title = "old", Sequence = 5 }.Save();

        var gallery = ctx.Render<DevGallery>(p => p.Add(it => it.ModuleKey, "g"));
        await upload(gallery, "sea.jpg");
        var added = all<GalleryImage>().Last();
        // The title is the file name without its extension.
        Assert.Equal(("sea", 6), (added.Title, added.Sequence));
        Assert.Equal("sea.jpg", File.ReadAllText(Elvavex.Environment.Current.MapVirtualPath(added.Image)));
        // The thumbnail URL carries width and height in its query; in raw markup the ampersand is
        // encoded as &amp;.
        Assert.Contains($"src=\"{added.Image}?width=356&amp;height=200", gallery.Markup);
    }

    [Fact]
    public async Task Gallery_pages_deletes_one_or_all_after_confirm_and_zips_all()
    {
        using var ctx = new ComponentHost(admin: true);
        // With PageSize 2, three uploads span two pages: the first page shows two items and the
        // stats read "1 - 2 z 3".
        new GalleryConfig { SiteName = "base", ModuleKey = "g", RepositoryName = "base", PageSize = 2 }.Save();
        var modal = ctx.Render<ModalHost>();
        var gallery = ctx.Render<DevGallery>(p => p.Add(it => it.ModuleKey, "g"));
        foreach (var name in new[] { "a.jpg", "b.jpg", "c.jpg" }) await upload(gallery, name);
        Assert.Equal(2, gallery.FindAll(".gallery-items > div").Count);
        Assert.Equal("1 - 2 z 3", gallery.Find(".pages-gallery .page-stats").TextContent);

        // the archive of each download, at the URL the gallery opens
        string[] zipped(int download)
        {
            // Takes the URL passed to the JS "open" call with the given index, maps it to a
            // physical path and returns the archive's entry names sorted, so the result does not
            // depend on the order inside the zip.
            using var zip = ZipFile.OpenRead(Elvavex.Environment.Current.MapVirtualPath((string)ctx.JSInterop.Invocations["open"][download].Arguments[0]!));
            return zip.Entries.Select(it => it.Name).Order().ToArray();
        }
        gallery.Find("component-button.download").Click();
        Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" }, zipped(0));

        gallery.Find(".gallery-items component-button.delete").Click();
        // The secondary button cancels the confirm, so nothing is deleted. The primary button on
        // the second try deletes the first item, "a".
        modal.Find(".modal-footer .btn-secondary").Click();
        Assert.Equal(3, all<GalleryImage>().Length);
        gallery.Find(".gallery-items component-button.delete").Click();
        modal.Find(".modal-footer .btn-primary").Click();
        Assert.Equal(new[] { "b", "c" }, all<GalleryImage>().Select(it => it.Title));
        // a later download writes its own archive and leaves the earlier one as it was
        gallery.Find("component-button.download").Click();
        Assert.Equal(new[] { "b.jpg", "c.jpg" }, zipped(1));
        // The first archive is read again after the second download and still holds all three
        // files.
        Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" }, zipped(0));

        // The delete in the component menu removes every image once it is confirmed, leaving the
        // empty-list markup.
        gallery.Find(".component-menu component-button.delete").Click();
        modal.Find(".modal-footer .btn-primary").Click();
        Assert.Empty(all<GalleryImage>());
        Assert.Contains("empty-list", gallery.Markup);
    }

    [Fact]
    public void Menu_nests_submenus_and_marks_the_current_page_and_its_parents()
    {
        using var ctx = new ComponentHost();
        var site = new Site("base").AsActual();
        foreach (var name in new[] { "about", "about/team" }) new Page(site, name).Save();
        // The current page is the child "about/team". Its ancestor "about" is selected but not
        // current, and "team" is current.
        state(ctx).Page = new Page(site, "about/team").AsActual();
        // About and Contact are ordered by Sequence. Team is nested under About through ParentUUID
        // and renders in a level-1 submenu.
        var about = new Menu { FolderName = "Menus~Main", Title = "About", Page = "about", Sequence = 1 }; about.Save();
        new Menu { FolderName = "Menus~Main", Title = "Contact", Url = "/contact", Sequence = 2 }.Save();
        new Menu { FolderName = "Menus~Main", Title = "Team", Page = "about/team", ParentUUID = about.UUID }.Save();

        var menu = ctx.Render<DevMenu>(p => p.Add(it => it.ModuleKey, "main").Add(it => it.CascadingMenu, true));
        var top = menu.FindAll("ul.menu-level-0 > li");
        Assert.Equal(new[] { ("About", "/about"), ("Contact", "/contact") }, top.Select(it => (it.QuerySelector("a")!.TextContent, it.QuerySelector("a")!.GetAttribute("href"))));
        Assert.Equal((true, false), (top[0].ClassList.Contains("menu-item-selected"), top[0].ClassList.Contains("menu-item-current")));
        Assert.DoesNotContain("menu-item-selected", top[1].ClassName);
        var team = menu.Find("ul.menu-level-0 > li > ul.submenu.menu-level-1 > li");
        Assert.Equal("/about/team", team.QuerySelector("a")!.GetAttribute("href"));
        Assert.Contains("menu-item-current", team.ClassName);
    }

    [Fact]
    public void Menu_admin_adds_edits_and_lists_items()
    {
        // An admin host, so the menu renders its add, edit and list buttons.
        using var ctx = new ComponentHost(admin: true);
        var modal = ctx.Render<ModalHost>();
        var menu = ctx.Render<DevMenu>(p => p.Add(it => it.ModuleKey, "main"));
        // Clicks the given button, types a title into the dialog and confirms it with the primary
        // button.
        void edit(string button, string title)
        {
            menu.Find(button).Click();
            modal.Find(".editable-field-title input").Change(title);
            modal.Find(".modal-footer .btn-primary").Click();
        }
        edit(".component-menu component-button.add", "Home");
        Assert.Equal("Home", menu.Find("ul.menu-level-0 > li a").TextContent);
        edit("ul.menu-level-0 > li component-button.edit", "Start");
        var saved = Assert.Single(all<Menu>());
        // Editing updates the one stored item instead of adding another, and an item created for
        // module key "main" is saved in the folder "Menus~Main".
        Assert.Equal(("Start", "Menus~Main"), (saved.Title, saved.FolderName));
        Assert.Equal("Start", menu.Find("ul.menu-level-0 > li a").TextContent);

        menu.Find(".component-menu component-button.list").Click();
        // The list button shows a message that contains the item's UUID.
        Assert.Contains(saved.UUID, modal.Find(".elvavex-message").TextContent);
    }

    /// <summary>Root > Child (current in the tests) > Grandchild, and Other > Hidden.</summary>
    static void trees(ComponentHost ctx, TreeType type = TreeType.Expand)
    {
        // The TreeType defaults to Expand. Tree_MaxLevel passes Full.
        new TreeConfig { SiteName = "base", ModuleKey = "cats", RepositoryName = "base", TreeType = type }.Save();
        Tree add(string title, Tree parent, int sequence = 0, string text = null, string image = null)
        {
            // UserKey is the lower-cased title. The tests route by it, so "child" selects the
            // Child node.
            var tree = new Tree { FolderName = "Trees~default", Title = title, UserKey = title.ToLowerInvariant(), ParentTreeUUID = parent?.UUID, Sequence = sequence, Text = text, Image = image };
            tree.Save();
            return tree;
        }
        // The innermost call runs first, so each parent is saved before its child and its UUID can
        // be set as ParentTreeUUID. Root has sequence 1 and Other sequence 2, so Root is listed
        // first.
        add("Grandchild", add("Child", add("Root", null, 1), text: "<p>About the child</p>", image: "/img/child.jpg"));
        add("Hidden", add("Other", null, 2));
    }

    /// <summary>
    /// Returns the text of every node link in document order, so nested nodes follow their parent
    /// in the flat array.
    /// </summary>
    static string[] nodes(IRenderedComponent<DevTree> tree) => tree.FindAll("li > a > span").Select(it => it.TextContent).ToArray();

    [Fact]
    public void Tree_expands_the_path_to_the_current_category_links_details_and_shows_a_new_one_at_once()
    {
        using var ctx = new ComponentHost(admin: true, routeValues: new() { ["UserKey"] = "child" });
        trees(ctx);
        // Runs the example's tree view setup before rendering. The detail links asserted below use
        // the /tree/ prefix.
        Example.SiteSetup.CreateTreeViews(ctx.Services);
        var modal = ctx.Render<ModalHost>();
        var tree = ctx.Render<DevTree>(p => p.Add(it => it.ModuleKey, "cats"));
        // The Expand type opens only the path to the current node: Grandchild shows under Child,
        // while Hidden under Other stays out.
        Assert.Equal(new[] { "Root", "Child", "Grandchild", "Other" }, nodes(tree));
        Assert.Equal("/tree/grandchild", tree.Find("ul.tree > li > ul.subtree > li > ul.subtree > li > a").GetAttribute("href"));
        Assert.Contains("expanded", tree.Find("li.tree-root").ClassName);
        Assert.Contains("current", tree.Find("li.tree-child").ClassName);

        tree.Find(".component-menu component-button.add").Click();
        modal.Find(".editable-field-title input").Change("Sibling");
        modal.Find(".modal-footer .btn-primary").Click();
        // The added node appears in the rendered tree at once, without rendering the tree again.
        Assert.Equal(new[] { "Root", "Child", "Grandchild", "Sibling", "Other" }, nodes(tree));

        // an init function that returns a new item hands that item to the dialog
        tree.InvokeAsync(() => tree.Instance.AddItem(it => new Tree { Repository = it.Repository, FolderName = it.FolderName, Title = "Fresh" })).GetAwaiter().GetResult();
        Assert.Equal("Fresh", modal.Find(".editable-field-title input").GetAttribute("value"));
        modal.Find(".modal-footer .btn-primary").Click();
        Assert.Equal(new[] { "Root", "Child", "Grandchild", "Sibling", "Fresh", "Other" }, nodes(tree));
    }

    [Fact]
    public void Tree_MaxLevel_cuts_levels_and_the_full_type_opens_every_node()
    {
        using var ctx = new ComponentHost(routeValues: new() { ["UserKey"] = "child" });
        trees(ctx, TreeType.Full);
        // With the Full type every node is shown, Hidden included.
        Assert.Equal(new[] { "Root", "Child", "Grandchild", "Other", "Hidden" }, nodes(ctx.Render<DevTree>(p => p.Add(it => it.ModuleKey, "cats"))));
        // Levels count from 0: Root and Other are level 0, Child and Hidden level 1 and Grandchild
        // level 2. MaxLevel 1 therefore drops only Grandchild.
        Assert.Equal(new[] { "Root", "Child", "Other", "Hidden" }, nodes(ctx.Render<DevTree>(p => p.Add(it => it.ModuleKey, "cats").Add(it => it.MaxLevel, 1))));
    }

    [Fact]
    public void Tree_detail_shows_the_category_with_breadcrumbs_and_seo()
    {
        using var ctx = new ComponentHost(url: "http://localhost/tree/child", routeValues: new() { ["UserKey"] = "child" });
        trees(ctx);
        // Writes the image into the web root so the detail renders it with a resize query.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(ctx.Host.WebRoot, "img")).FullName, "child.jpg"), "jpeg");

        var detail = ctx.Render<DevTreeDetail>(p => p.Add(it => it.ModuleKey, "cats").Add(it => it.RenderSubTree, true));
        Assert.Equal("Child", detail.Find(".kategorie-detail h1.title").TextContent);
        Assert.Equal("<p>About the child</p>", detail.Find(".kategorie-detail .text").InnerHtml);
        Assert.StartsWith("/img/child.jpg?width=356&height=200", detail.Find(".kategorie-detail-img img").GetAttribute("src"));
        // The share link is built from the current page URL.
        Assert.Equal("https://www.facebook.com/sharer/sharer.php?u=http://localhost/tree/child", detail.Find("a.share").GetAttribute("href"));
        Assert.Equal("/tree/grandchild", detail.Find(".tree-subitems li a").GetAttribute("href"));
        // The breadcrumbs run from the root down to the current category.
        Assert.Equal(new[] { ("Root", "/tree/root"), ("Child", "/tree/child") }, get<NavigationService>(ctx).Items.Select(it => (it.Title, it.Url)));
        // The page title is the category title and the description is its text with the HTML tags
        // removed.
        Assert.Equal(("Child", "About the child"), (get<FrontHtmlService>(ctx).Title, get<FrontHtmlService>(ctx).Description));
    }

    [Fact]
    public void Tree_detail_of_an_unknown_key_answers_404_and_lists_the_roots()
    {
        using var ctx = new ComponentHost(routeValues: new() { ["UserKey"] = "nope" });
        // The request is installed before rendering so the 404 status can be set on its response.
        var http = request(ctx);
        trees(ctx);
        var detail = ctx.Render<DevTreeDetail>(p => p.Add(it => it.ModuleKey, "cats"));
        Assert.Equal(404, http.Response.StatusCode);
        Assert.Equal("Kategorie 'nope' nebyla nalezena.", get<HttpContextService>(ctx).NotFoundMessage);
        // For an unknown key the detail lists the root categories instead, in sequence order.
        Assert.Equal(new[] { "Root", "Other" }, detail.FindAll(".tree-root-items > li > a > span").Select(it => it.TextContent));
        // No page title is set for a category that was not found.
        Assert.Null(get<FrontHtmlService>(ctx).Title);
    }

    /// <summary>Page "blog" with an "Articles" item set up by its service, as when the admin adds it.</summary>
    static (Page page, DynamicPageItem item, ArticleConfig config) blog(ComponentHost ctx)
    {
        var page = new Page(new Site("base").AsActual(), "blog");
        var item = new DynamicPageItem { TypeName = "Articles" };
        page.DynamicItems.Add(item);
        // Init gives the item its parameters, including ModuleKey. The tuple's config is then
        // loaded by that key.
        get<ArticlesItemService>(ctx).Init(page, item);
        page.Save();
        return (page, item, new ArticleConfig { SiteName = "base", ModuleKey = item.Parameters.GetValue<string>("ModuleKey") }.AsActual());
    }

    static Article article(ArticleConfig config, string title, DateTime date, string tags = null, bool visible = true)
    {
        // The visible flag sets both Published and Visible. The perex is "perex " plus the title,
        // which the detail page test expects as the description.
        var article = new Article { FolderName = config.FolderName, Title = title, UserKey = title.ToLowerInvariant(), Date = date, Tags = tags, Published = visible, Visible = visible, Perex = "perex " + title };
        article.Save();
        return article;
    }

    internal static RenderFragment fragment(ComponentHost ctx, DynamicPageItem item)
        => ctx.Services.GetServices<IPageItemKeyService>().First(it => it._DependencyKey == item.TypeName).Render(item);

    static Rendered render(ComponentHost ctx, DynamicPageItem item) => ctx.Render(fragment(ctx, item));

    static string[] titles(Rendered list) => list.FindAll(".articles-items h2.title").Select(it => it.TextContent).ToArray();

    [Fact]
    public void Articles_item_lists_its_tagged_articles_with_images_and_detail_links()
    {
        using var ctx = new ComponentHost();
        var (_, item, config) = blog(ctx);
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(ctx.Host.WebRoot, "img")).FullName, "a.jpg"), "jpeg");
        var alpha = article(config, "Alpha", new DateTime(2024, 3, 1), "|news|");
        alpha.Image = "/img/a.jpg"; alpha.Save();
        article(config, "Beta", new DateTime(2024, 3, 2), "|sport|");
        article(config, "Gamma", new DateTime(2024, 3, 3), "|news|sport|");
        var future = article(config, "Future", new DateTime(2024, 3, 5), "|news|");
        // The article's ExposeDate lies a day ahead, so it is left out of every list even though
        // it has the tag and the newest date.
        future.ExposeDate = DateTime.Now.AddDays(1); future.Save();

        item.Parameters["FilterByTags"] = "news, sport";
        // When several tags are listed, an article needs all of them. Only Gamma has both news and
        // sport.
        Assert.Equal(new[] { "Gamma" }, titles(render(ctx, item)));
        item.Parameters["FilterByTags"] = "news";
        var list = render(ctx, item);
        // With news alone the list shows Gamma before Alpha because it is newest first. Future is
        // still missing because it is not yet exposed.
        Assert.Equal(new[] { "Gamma", "Alpha" }, titles(list));
        Assert.Equal("/blog/alpha", list.Find(".article-alpha h2 a").GetAttribute("href"));
        Assert.Equal("/blog/alpha", list.Find(".article-alpha .image a").GetAttribute("href"));
        Assert.StartsWith("/img/a.jpg?width=356&height=200&mode=crop", list.Find(".article-alpha .image img").GetAttribute("src"));
        // The date is written as day, month and year, each followed by ". " except the year.
        Assert.Equal("1. 3. 2024", list.Find(".article-alpha .date").TextContent);
    }

    [Fact]
    public async Task Articles_page_by_links_load_more_and_auto_load()
    {
        // Page numbers start at 0. With five articles and PageSize 2, page=1 skips two and shows
        // A3 and A2; the previous link drops the query for page 0 and the next link asks for page
        // 2.
        using var ctx = new ComponentHost(url: "http://localhost/blog?page=1");
        var (_, item, config) = blog(ctx);
        for (var day = 1; day <= 5; day++) article(config, "A" + day, new DateTime(2024, 1, day));
        config.PageSize = 2; config.Save();

        var list = render(ctx, item);
        Assert.Equal(new[] { "A3", "A2" }, titles(list));
        Assert.Equal(("http://localhost/blog", "http://localhost/blog?page=2"), (list.Find(".page-prev a").GetAttribute("href"), list.Find(".page-next a").GetAttribute("href")));

        config.PaggingType = PaggingType.LoadMore; config.Save();
        list = render(ctx, item);
        // The label counts what is left: 5 articles minus 2 skipped minus 2 shown leaves 1. After
        // A1 is loaded the button disappears.
        Assert.Equal("Načíst dalších 1", list.Find(".button-load-more").GetAttribute("value"));
        list.Find(".button-load-more").Click();
        Assert.Equal(new[] { "A3", "A2", "A1" }, titles(list));
        Assert.Empty(list.FindAll(".button-load-more"));

        // The page query is removed from RawUrl so the auto-loading list starts at the first page
        // (A5, A4). One intersection then loads the next two.
        state(ctx).RawUrl = "http://localhost/blog";
        config.PaggingType = PaggingType.AutoLoad; config.Save();
        list = render(ctx, item);
        var observer = list.FindComponent<Blazor.IntersectionObserver.Components.IntersectionObserve>().Instance;
        await list.InvokeAsync(() => observer.IsIntersectingChanged.InvokeAsync(true));
        Assert.Equal(new[] { "A5", "A4", "A3", "A2" }, titles(list));
    }

    static void dated(ArticleConfig config)
    {
        article(config, "Old", new DateTime(2023, 5, 1));
        article(config, "March1", new DateTime(2024, 3, 1));
        article(config, "March2", new DateTime(2024, 3, 2));
        article(config, "July", new DateTime(2024, 7, 1));
    }

    [Fact]
    public void Articles_filter_counts_years_and_months_filters_the_list_and_is_remembered()
    {
        // The filter cookie written by the first host is replayed by the second and by the third.
        string cookie;
        using (var ctx = new ComponentHost())
        {
            var http = request(ctx);
            var (_, item, config) = blog(ctx);
            dated(config);
            var filter = ctx.Render<DevArticlesFilter>(p => p.Add(it => it.ModuleKey, config.ModuleKey));
            var list = render(ctx, item);
            // Years are listed newest first, each with its article count, after an "all years"
            // entry.
            Assert.Equal(new[] { "Všechny roky", "2024 (3)", "2023 (1)" }, filter.FindAll(".articles-filter-years .filter-item").Select(it => it.TextContent));

            filter.FindAll(".articles-filter-years .filter-item")[1].Click();
            Assert.Equal(new[] { "July", "March2", "March1" }, titles(list));
            // Month names come from the current culture's MMMM format, so the expected strings are
            // built the same way rather than written out.
            Assert.Equal(new[] { "Všechny měsíce", new DateTime(2024, 7, 1).ToString("MMMM") + " (1)", new DateTime(2024, 3, 1).ToString("MMMM") + " (2)" },
                filter.FindAll(".articles-filter-months .filter-item").Select(it => it.TextContent));
            // Index 2 is the older month, the one with two articles.
            filter.FindAll(".articles-filter-months .filter-item")[2].Click();
            Assert.Equal(new[] { "March2", "March1" }, titles(list));
            // Keeps only the name=value part of the last Set-Cookie header.
            cookie = http.Response.Headers.SetCookie.Last()!.Split(';')[0];
            Assert.StartsWith(Uri.EscapeDataString("Articles.Filter_" + config.ModuleKey) + "=", cookie);
        }

        using (var ctx = new ComponentHost())
        {
            request(ctx, cookie);
            var (_, item, config) = blog(ctx);
            dated(config);
            // The second host sets no filter itself; the replayed cookie alone narrows the list to
            // that month.
            Assert.Equal(new[] { "March2", "March1" }, titles(render(ctx, item)));
        }

        // in the circuit (no request) the cookie is read through JS, after the filter's first render
        using (var ctx = new ComponentHost())
        {
            // With no HTTP context, the filter reads cookies through the JS call set up below. The
            // result is supplied only after the first render, and the filter then publishes the
            // stored year and month on the event bus.
            get<IHttpContextAccessor>(ctx).HttpContext = null;
            var (_, _, config) = blog(ctx);
            var cookies = ctx.JSInterop.Setup<Dictionary<string, string>>("elvavex.getCookies");
            var listener = new FilterListener();
            get<Web.EventBus.IScopedEventBus>(ctx).Subscribe(listener);
            var filter = ctx.Render<DevArticlesFilter>(p => p.Add(it => it.ModuleKey, config.ModuleKey));
            cookies.SetResult(new() { ["Articles.Filter_" + config.ModuleKey] = Uri.UnescapeDataString(cookie.Split('=', 2)[1]) });
            filter.WaitForAssertion(() => Assert.Equal((2024, 3), (listener.Heard.Single().Year, listener.Heard.Single().Month)));
        }
    }

    /// <summary>
    /// A subscriber whose HandleAsync records every ArticleFilterEvent the scoped event bus
    /// delivers.
    /// </summary>
    class FilterListener
    {
        public List<EventBus.ArticleFilterEvent> Heard { get; } = new();
        public Task HandleAsync(EventBus.ArticleFilterEvent message) { Heard.Add(message); return Task.CompletedTask; }
    }

    /// <summary>The detail page the Articles item made, with all its items, rendered in a request.</summary>
    static (Rendered page, DefaultHttpContext http) detailPage(ComponentHost ctx, Page list)
    {
        var http = request(ctx);
        // The detail page is the "article-detail" child of the list page. Its items are rendered
        // in order into one fragment so they share the same request and services.
        var detail = new Page(new Site("base").AsActual(), "article-detail", list).AsActual();
        return (ctx.Render(b => { foreach (var item in detail.DynamicItems) b.AddContent(0, fragment(ctx, item)); }), http);
    }

    [Fact]
    public async Task Article_detail_page_shows_the_article_and_its_gallery_files_photos_under_it()
    {
        using var ctx = new ComponentHost(admin: true, routeValues: new() { ["UserKey"] = "alpha" });
        var (list, _, config) = blog(ctx);
        var alpha = article(config, "Alpha", new DateTime(2024, 3, 1));
        alpha.Text = "<p>Body</p>"; alpha.Save();

        var (page, _) = detailPage(ctx, list);
        Assert.Equal("Alpha", page.Find(".article-detail h1.title").TextContent);
        Assert.Equal("<p>Body</p>", page.Find(".article-detail .text").InnerHtml);
        Assert.Equal(("Alpha", "perex Alpha"), (get<FrontHtmlService>(ctx).Title, get<FrontHtmlService>(ctx).Description));

        await upload(page, "photo.jpg");
        var photo = Assert.Single(all<GalleryImage>());
        // The uploaded photo takes the article as its parent, which is how another article's
        // gallery shows none of it.
        Assert.Equal(alpha.UUID, photo.ParentUUID);
        Assert.Contains(photo.Image, page.Find(".gallery-items").InnerHtml);

        // another article's page shows none of them
        article(config, "Beta", new DateTime(2024, 3, 2));
        // Switching the route key and rendering the detail page again shows the other article.
        state(ctx).RouteValues["UserKey"] = "beta";
        (page, _) = detailPage(ctx, list);
        Assert.Contains("empty-list", page.Markup);
        Assert.DoesNotContain(photo.Image, page.Markup);
    }

    [Fact]
    public void Article_detail_answers_404_to_visitors_for_an_unknown_or_hidden_article()
    {
        using var ctx = new ComponentHost(routeValues: new() { ["UserKey"] = "hidden" });
        var (list, _, config) = blog(ctx);
        // A hidden article is treated like a missing one for a visitor (the host is not admin):
        // the response is 404 and no page title is set.
        article(config, "Hidden", new DateTime(2024, 3, 1), visible: false);
        var (page, http) = detailPage(ctx, list);
        Assert.Equal(404, http.Response.StatusCode);
        Assert.Contains("Článek nebyl nalezen.", page.Markup);
        Assert.Null(get<FrontHtmlService>(ctx).Title);

        state(ctx).RouteValues["UserKey"] = "nope";
        (_, http) = detailPage(ctx, list);
        // For an unknown key the not-found message is stored in the request's Items under
        // "Elvavex.NotFound".
        Assert.Equal("Článek 'nope' nebyl nalezen.", http.Items["Elvavex.NotFound"]);
    }

    [Fact]
    public void Search_suggests_published_articles_from_four_characters_and_Enter_opens_the_results()
    {
        using var ctx = new ComponentHost();
        // The config's module key is the key the search box gets as its
        // AutocompleteSearchConfigKey.
        var config = new ArticleConfig { SiteName = "base", ModuleKey = "news", RepositoryName = "base" };
        config.Save();
        article(config, "Zahrada jaro", DateTime.Today);
        article(config, "Zahrada tajna", DateTime.Today, visible: false);
        article(config, "Sklep", DateTime.Today);

        var box = ctx.Render<DevSearchComponent<Article>>(p => p.Add(it => it.AutocompleteSearchConfigKey, "news"));
        var suggestions = () => box.FindAll(".search-result a").Select(it => (it.TextContent, it.GetAttribute("href"))).ToArray();
        void type(string text)
        {
            box.Find("input.search-pole").Input(text);
            box.Find("input.search-pole").KeyUp(new KeyboardEventArgs { Code = "KeyA" });
        }
        type("zah");
        // Waits so that any delayed search after the three-character input would have run before
        // the list is checked as empty.
        Thread.Sleep(800);
        Assert.Empty(suggestions());
        type("zahr");
        // From four characters on, only published titles that match are suggested, each linked
        // under /clanek/ by its title.
        box.WaitForAssertion(() => Assert.Equal(new[] { ("Zahrada jaro", "/clanek/zahrada jaro") }, suggestions()), TimeSpan.FromSeconds(5));

        // Enter opens the results page with the typed text as the last path segment.
        box.Find("input.search-pole").KeyUp(new KeyboardEventArgs { Code = "Enter" });
        box.WaitForAssertion(() => Assert.Equal("http://localhost/vysledky-hledani/zahr", get<NavigationManager>(ctx).Uri));

        type("zah");
        // Going back to three characters clears the suggestions again.
        box.WaitForAssertion(() => Assert.Empty(suggestions()), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void Popup_shows_inside_its_dates_and_closing_hides_it()
    {
        using var ctx = new ComponentHost();
        // The window runs from yesterday to tomorrow, so the popup is due now.
        new PopupConfig { SiteName = "base", ModuleKey = "popup", Title = "Akce", Text = "<b>Sleva</b>", FromDate = DateTime.Now.AddDays(-1), ToDate = DateTime.Now.AddDays(1) }.Save();

        var popup = ctx.Render<DevPopup>(p => p.Add(it => it.ModuleKey, "popup"));
        Assert.Contains("<b>Sleva</b>", popup.Markup);
        popup.Find("button.p-close").Click();
        Assert.DoesNotContain("pop-component", popup.Markup);
    }

    [Fact]
    public void Popup_closes_anywhere_stays_closed_by_cookie_and_admin_shows_it_again()
    {
        // The cookie name joins "Popup_", the module key and the title.
        var key = "Popup_popup_Akce";
        void save(int fromDays, int toDays) => new PopupConfig { SiteName = "base", ModuleKey = "popup", Title = "Akce", Text = "Sleva", FromDate = DateTime.Now.AddDays(fromDays), ToDate = DateTime.Now.AddDays(toDays), CookieHours = 2 }.Save();
        using (var ctx = new ComponentHost())
        {
            // A window that starts tomorrow renders no popup.
            save(1, 2);
            Assert.DoesNotContain("pop-component", ctx.Render<DevPopup>(p => p.Add(it => it.ModuleKey, "popup")).Markup);
            save(-1, 1);
            var popup = ctx.Render<DevPopup>(p => p.Add(it => it.ModuleKey, "popup"));
            // The closed flag is stored for CookieHours 2, that is 2 × 3600 = 7200 seconds.
            Assert.Equal(new object[] { key, "false", 7200L }, ctx.JSInterop.VerifyInvoke("elvavex.setCookie").Arguments.Take(3));
            // A click anywhere on the popup closes it.
            popup.Find(".pop-component").Click();
            Assert.DoesNotContain("pop-component", popup.Markup);
        }
        using (var ctx = new ComponentHost(admin: true, url: "http://localhost/akce"))
        {
            // The request carries the cookie that marks the popup closed, so it stays hidden even
            // inside its dates.
            var http = request(ctx, key + "=false");
            save(-1, 1);
            var popup = ctx.Render<DevPopup>(p => p.Add(it => it.ModuleKey, "popup"));
            Assert.DoesNotContain("pop-component", popup.Markup);
            // The admin button clears the cookie and then navigates to the current URL so the
            // popup shows again.
            popup.FindAll(".popup-admin button").Single(it => it.TextContent == "Zobrazit popup").Click();
            Assert.StartsWith(key + "=;", http.Response.Headers.SetCookie.ToString());
            popup.WaitForAssertion(() => Assert.Equal("http://localhost/akce", get<NavigationManager>(ctx).Uri));
        }
    }

    [Fact]
    public void Map_item_shows_its_address_in_the_size_given()
    {
        using var ctx = new ComponentHost();
        var item = new DynamicPageItem { TypeName = "GoogleMap" };
        // Init fills the default parameters. Only the address and the width are changed
        // afterwards.
        get<GoogleMapItemService>(ctx).Init(new Page(new Site("base"), "contact"), item);
        item.Parameters["Address"] = "Praha, Karlova 1";
        item.Parameters["Width"] = "600";

        var frame = render(ctx, item).Find("iframe");
        // The width comes from the parameter and the height keeps its default of 500.
        Assert.Equal(("600", "500"), (frame.GetAttribute("width"), frame.GetAttribute("height")));
        // The address is form-encoded into the query: the comma becomes %2C and spaces become +.
        Assert.StartsWith("https://maps.google.com/maps?q=Praha%2C+Karlova+1&", frame.GetAttribute("src"));
        // An anonymous principal may not edit the map item.
        Assert.False(get<GoogleMapItemService>(ctx).IsEditable(item, new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity())));
    }

    [Fact]
    public void Page_menu_lists_root_pages_by_menu_index()
    {
        using var ctx = new ComponentHost();
        var site = new Site("base").AsActual();
        // Root pages are ordered by MenuIndex, so about (1) comes before home (2). "about/team" is
        // not a root page and is left out.
        new Page(site, "home") { MenuIndex = 2 }.Save();
        new Page(site, "about") { MenuIndex = 1, PageTitle = "O nás" }.Save();
        new Page(site, "about/team") { MenuIndex = 0 }.Save();
        state(ctx).Page = new Page(site, "about").AsActual();

        var items = ctx.Render<DevPageMenu>().FindAll("ul > li");
        // The link text is PageTitle where one is set, otherwise the page name.
        Assert.Equal(new[] { ("O nás", "/about"), ("home", "/home") }, items.Select(it => (it.QuerySelector("a")!.TextContent, it.QuerySelector("a")!.GetAttribute("href"))));
        Assert.Equal((true, false), (items[0].ClassList.Contains("selected"), items[1].ClassList.Contains("selected")));
    }

    /// <summary>Page "contact" with a "Form" item set up by its service; its config gets <paramref name="configure"/>.</summary>
    static Rendered contactForm(ComponentHost ctx, Action<FormPostedConfig> configure)
    {
        // A "contact" page with a Form item. The item service gives it its ModuleKey, and the
        // config is loaded by that key, changed by configure and saved before the form renders.
        var item = new DynamicPageItem { TypeName = "Form" };
        var page = new Page(new Site("base").AsActual(), "contact");
        page.DynamicItems.Add(item);
        get<FormPostedItemService>(ctx).Init(page, item);
        var config = new FormPostedConfig { SiteName = "base", ModuleKey = item.Parameters.GetValue<string>("ModuleKey") }.AsActual();
        configure(config);
        config.Save();
        return render(ctx, item);
    }

    /// <summary>
    /// Fills the name and phone fields and submits the form.
    /// </summary>
    static void post(Rendered form, string name, string phone)
    {
        form.Find(".form-name input").Change(name);
        form.Find(".form-phone input").Change(phone);
        form.Find("form").Submit();
    }


    [Fact]
    public void Form_item_saves_the_post_mails_it_and_shows_the_message()
    {
        using var ctx = new ComponentHost(url: "http://localhost/contact");
        // The placeholders {Name} and {Phone} in the subject and body are filled from the posted
        // fields.
        new MailConfig { SiteName = "base", UUID = "contact-mail", To = "shop@example.com", Subject = "Form {Name}", Body = "Phone {Phone}" }.Save();
        var form = contactForm(ctx, c => { c.SaveForm = true; c.ClientMessage = "Děkujeme"; c.MailConfigsUUIDs = ["contact-mail"]; });

        post(form, "Jan", "601 123 456");
        var saved = Assert.Single(all<FormPosted>());
        // The post is saved in the folder "Form~contact", named after the page, together with the
        // URL it was sent from.
        Assert.Equal(("Jan", "601 123 456", "Form~contact", "http://localhost/contact"), (saved.Name, saved.Phone, saved.FolderName, saved.Url));
        var mail = Assert.Single(TestHost.Mails());
        Assert.Contains("To: shop@example.com", mail);
        Assert.Contains("Subject: Form Jan", mail);
        // The body is Base64-encoded in the captured mail, so its encoded text is what ends the
        // message.
        Assert.EndsWith(Convert.ToBase64String("Phone 601 123 456"u8.ToArray()), mail.Trim());
        Assert.Equal("Děkujeme", form.Find(".form-message.success .form-message-text").TextContent);
        // A successful post clears the inputs. A missing value attribute counts as empty.
        Assert.Equal("", form.Find(".form-name input").GetAttribute("value") ?? "");
    }

    [Fact]
    public void Form_refuses_a_bad_phone_saves_as_a_new_state_and_redirects()
    {
        using var ctx = new ComponentHost();
        new MailConfig { SiteName = "base", UUID = "new-mail", To = "shop@example.com", Subject = "New {Name}" }.Save();
        new StateConfig { SiteName = "base", ModuleKey = "orders", InitialState = "New", States = [new State { Name = "New", MailConfigsUUIDs = ["new-mail"] }, new State { Name = "Done" }] }.Save();
        var form = contactForm(ctx, c => { c.SaveForm = true; c.StateConfigUUID = "StateConfig.orders"; c.RedirectUrl = "/diky"; });

        // "12345" is refused: the phone field is marked invalid and nothing is saved.
        post(form, "Jan", "12345");
        Assert.Contains("invalid", form.Find(".form-phone").ClassName);
        Assert.Empty(all<FormPosted>());

        post(form, "Jan", "+420 601123456");
        // An accepted post gets the state config's initial state, that state's mail is sent, and
        // the form then redirects to RedirectUrl.
        Assert.Equal("New", Assert.Single(all<FormPosted>()).State);
        Assert.Contains("Subject: New Jan", Assert.Single(TestHost.Mails()));
        form.WaitForAssertion(() => Assert.Equal("http://localhost/diky", get<NavigationManager>(ctx).Uri));
    }
}
