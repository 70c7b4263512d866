/*
 * Integration tests of the services that the web-modules registration adds, each run on its own
 * TestHost. They cover registrations, ModuleManager's per-request parent links, the article
 * sitemap, the form sidebar, sub-page and menu creation, page items setting up their configs, the
 * state workflow with its mails, and the tree, parameter and article-filter services. Data is
 * saved straight through each content's Save() and read back through services fetched from the
 * host. Some tests dispose the host and build a new one with an extra ServiceCollection, so that a
 * type declared here is registered. Component tests render through a separate ComponentHost, and
 * the three types at the end of the file serve those tests.
 */
using System.Reflection;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Services;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.Web.Services.Sitemap;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables;
using Elvavex.WebModules.EventBus;
using Elvavex.WebModules.Helpers;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;
using Elvavex.WebModules.Example.Contents;
using ParameterValue = Elvavex.WebModules.Models.ParameterValue;
using IStateConfig = Elvavex.WebModules.Configs.IStateConfig;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.WebModules.Tests
{
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Not readonly because two tests dispose this host and replace it with one carrying extra
        /// registrations.
        /// </summary>
        TestHost host = new();
        public void Dispose() => host.Dispose();

        /// <summary>
        /// Single throws when no page-item service, or more than one, carries the key, so each
        /// lookup also checks that the key is registered exactly once.
        /// </summary>
        IPageItemKeyService item(string key) => host.Get<IEnumerable<IPageItemKeyService>>().Single(it => it._DependencyKey == key);

        /// <summary>
        /// The returned page holds the very DynamicPageItem instances passed in, so the parameters
        /// that Init writes can be read straight from them.
        /// </summary>
        static Page page(string name, params DynamicPageItem[] items)
            => new Page(new Site("base"), name) { Layout = "main", DynamicItems = items.ToList() };

        [Fact]
        public void AddElvavexWebModules_registers_page_items_config_editors_and_stores_and_sidebar()
        {
            foreach (var key in new[] { "Articles", "ArticlesFilter", "ArticleDetail", "Gallery", "GoogleMap", "Form" })
                Assert.Equal(key, item(key)._DependencyKey);
            foreach (var type in new[] { typeof(MenuConfig), typeof(ArticleConfig), typeof(GalleryConfig), typeof(FormPostedConfig), typeof(TreeConfig), typeof(BannerConfig), typeof(StateConfig), typeof(PopupConfig) })
            {
                // Each config type is closed over both open generics, and GetRequiredService
                // throws if either the editor or the store is not registered.
                Assert.NotNull(host.Services.GetRequiredService(typeof(IEditable<>).MakeGenericType(type)));
                Assert.NotNull(host.Services.GetRequiredService(typeof(IPersistableService<>).MakeGenericType(type)));
            }
            // PageManager must resolve to the module subclass, which supplies the CreateSubPages
            // behaviour tested further down.
            Assert.IsType<ModulePageManager>(host.Get<PageManager>());
            Assert.Contains(host.Get<IEnumerable<ISitemapItemService>>(), it => it is ArticleSitemapService);
            Assert.Contains(SidebarService.ItemServices, it => it is FormSidebarService);
        }

        [Fact]
        public void ModuleManager_shares_parent_content_links_within_one_request_only()
        {
            // The parent link is kept per HttpContext: after the accessor gets a fresh context,
            // the link set before is gone.
            var accessor = host.Get<IHttpContextAccessor>();
            accessor.HttpContext = new DefaultHttpContext();
            host.Get<ModuleManager>().SetParentContentUUID("ArticleConfig.news", "a1");
            Assert.Equal("a1", host.Get<ModuleManager>().GetParentContentUUID("ArticleConfig.news"));

            accessor.HttpContext = new DefaultHttpContext();
            Assert.Null(host.Get<ModuleManager>().GetParentContentUUID("ArticleConfig.news"));
            // With no context, a ModuleManager instance keeps links for itself, so a second
            // instance resolved afterwards sees none.
            accessor.HttpContext = null;
            var alone = host.Get<ModuleManager>();
            alone.SetParentContentUUID("ArticleConfig.news", "a2");
            Assert.Equal("a2", alone.GetParentContentUUID("ArticleConfig.news"));
            Assert.Null(host.Get<ModuleManager>().GetParentContentUUID("ArticleConfig.news"));
        }

        [Fact]
        public void Sitemap_lists_each_published_article_of_modules_with_detail_once_lower_cased()
        {
            new ArticleConfig { SiteName = "base", ModuleKey = "news", FolderName = "news", DetailUrlFormat = "/Clanek/{UserKey}" }.Save();
            // This config shares the folder and differs only in the case of its URL, so after
            // lower-casing both configs yield one entry.
            new ArticleConfig { SiteName = "base", ModuleKey = "same", FolderName = "news", DetailUrlFormat = "/clanek/{UserKey}" }.Save();
            // HasDetail false keeps this module out of the sitemap even though it reads the same
            // folder.
            new ArticleConfig { SiteName = "base", ModuleKey = "nodetail", FolderName = "news", DetailUrlFormat = "/x/{UserKey}", HasDetail = false }.Save();
            var article = new Article { FolderName = "news", Title = "Hello", UserKey = "Hello" }; article.Save();
            // An unpublished article and one in another folder, neither of which may produce an
            // entry.
            new Article { FolderName = "news", Title = "Draft", Published = false }.Save();
            new Article { FolderName = "other", Title = "Elsewhere" }.Save();

            var sitemap = new SitemapModel(new Site("base").AsActual());
            // Every registered sitemap service gets the same model to add to; only the article
            // service is expected to contribute here.
            foreach (var service in host.Get<IEnumerable<ISitemapItemService>>()) service.UpdateSitemap(sitemap);

            var entry = Assert.Single(sitemap.SitemapItems);
            Assert.Equal("/clanek/hello", entry.Url);
            // LastModified is the stored UTC modification date converted to local time, so
            // AsActual re-reads the saved copy to compare.
            Assert.Equal(article.AsActual().UtcLastModificationDate.ToLocalTime(), entry.LastModified);
        }

        [Fact]
        public void Form_sidebar_lists_saving_forms_of_every_site_with_admin_links()
        {
            // ItemServices is a static list, so Last() picks one FormSidebarService from it.
            var sidebar = SidebarService.ItemServices.OfType<FormSidebarService>().Last();
            // With no form configs saved yet, the sidebar has no group at all.
            Assert.Empty(sidebar.GetSidebarItems());

            // Site "en" uses repository "base", and its form must still be listed with the site
            // name in its link.
            new Site("en") { Repository = "base" }.Save();
            new FormPostedConfig { SiteName = "base", ModuleKey = "contact", MenuTitle = "Kontakt", SaveForm = true }.Save();
            // SaveForm is not set here, so this form gets no sidebar link.
            new FormPostedConfig { SiteName = "base", ModuleKey = "quiet" }.Save();
            new FormPostedConfig { SiteName = "en", ModuleKey = "order", SaveForm = true }.Save();

            var group = Assert.Single(sidebar.GetSidebarItems());
            Assert.Equal("Formuláře", group.Text);
            // Text is MenuTitle, or ModuleKey when no title is set ("order"); links for site base
            // omit the site segment, while others insert it, as in admin/forms/en/order.
            Assert.Equal(new[] { "Kontakt admin/forms/contact", "order admin/forms/en/order" }, group.SubItems.Select(it => it.Text + " " + it.To));
        }

        [Fact]
        public void CreateSubPages_saves_the_menu_config_and_first_menu_item_once()
        {
            // The sub-page layout is stored first; the pages below use it, and the suffix "side"
            // becomes the menu config's ModuleKey.
            host.Get<IPersistableService<Layout>>().Save(new Layout(new Site("base"), PageManager.SubPageLayoutPrefix + "side"));
            var manager = host.Get<PageManager>();

            var created = manager.CreateSubPages(new Page(new Site("base"), "about") { Layout = "SubPage-side", PageTitle = "O nás" });
            Assert.Equal("about", created.FullName);
            var config = new MenuConfig { SiteName = "base", ModuleKey = "side" }.AsActual();
            // The first call creates the MenuConfig with the page as RootPage, the layout for new
            // pages and the folder "Menus~side".
            Assert.Equal(("about", "SubPage-side", "Menus~side", "base"), (config.RootPage, config.NewPageLayout, config.FolderName, config.RepositoryName));
            Assert.Equal(nameof(Menu.Sequence), Assert.Single(config.Orders).Property);

            // A second page with the same layout must neither make another config nor add a menu
            // item, so one Menu row, for "about", remains.
            Assert.NotNull(manager.CreateSubPages(new Page(new Site("base"), "contact") { Layout = "SubPage-side", PageTitle = "Kontakt" }));
            using var ctx = RepositoryDbContext.Create("base");
            var menu = Assert.Single(ctx.Set<Menu>().ToList());
            Assert.Equal(("O nás", "about", "Menus~side"), (menu.Title, menu.Page, menu.FolderName));
        }

        [Fact]
        public void GetPagesWithoutMenu_gives_admin_pages_no_menu_item_points_to()
        {
            var pages = host.Get<IPageManager>();
            // "home" is a root page and "items" is a page-item page; "linked" gets a menu item
            // below, which leaves "lonely" as the one admin page without a menu.
            foreach (var (name, type, root) in new[] { ("home", PageType.Admin, true), ("linked", PageType.Admin, false), ("lonely", PageType.Admin, false), ("items", PageType.PageItem, false) })
                pages.Save(new Page(new Site("base"), name) { PageType = type, IsRootPage = root });
            new Menu { Title = "Linked", Page = "linked" }.Save();

            var manager = host.Get<MenuManager>();
            Assert.Equal(new[] { "lonely" }, manager.GetPagesWithoutMenu(new Site("base").AsActual()).Select(it => it.FullName));
            // Passing false drops the admin-only restriction, so "items" joins; the names are
            // sorted because the order is not fixed.
            Assert.Equal(new[] { "items", "lonely" }, manager.GetPagesWithoutMenu(new Site("base").AsActual(), false).Select(it => it.FullName).OrderBy(it => it));
        }

        [Fact]
        public void Content_component_named_in_the_config_replaces_the_module_render()
        {
            var entry = Assembly.GetEntryAssembly();
            // The entry assembly is pointed at this test assembly so the content service can see
            // CardsTemplate, and finally restores it even when an assertion fails.
            Assembly.SetEntryAssembly(typeof(ServiceTests).Assembly);
            try
            {
                using var ctx = new ComponentHost();
                var service = ctx.Services.GetRequiredService<ComponentContentService>();
                Assert.Contains("Cards", service.GetAllContentNames());
                // An unknown content name gives null rather than throwing.
                Assert.Null(service.GetContent("Missing"));

                new GalleryConfig { SiteName = "base", ModuleKey = "photos", RepositoryName = "base", ContentComponent = "Cards" }.Save();
                new GalleryImage { FolderName = new GalleryConfig().FolderName, Title = "Sea" }.Save();
                // Because the config names "Cards", DevGallery must render CardsTemplate's markup
                // for the module instead of its own.
                var cut = ctx.Render<DevGallery>(p => p.Add(it => it.ModuleKey, "photos"));
                Assert.Contains("<p class=\"cards\">photos: Sea</p>", cut.Markup);
            }
            finally
            {
                Assembly.SetEntryAssembly(entry);
            }
        }

        [Fact]
        public async Task Data_pipeline_restricts_to_the_parent_tree_sorts_and_filters()
        {
            host.Dispose();
            // TreeGalleryConfig is declared in this file, so the new host registers a file store
            // for it before the config can be saved.
            host = new TestHost(new ServiceCollection().AddTransient<IPersistableService<TreeGalleryConfig>, FilePersistableServiceBase<TreeGalleryConfig>>());
            // MaximumLevel 2 allows two levels below the parent.
            var config = new TreeGalleryConfig { SiteName = "base", ModuleKey = "g", RepositoryName = "base", WithParent = "TreeGalleryConfig|x", MaximumLevel = 2 };
            config.Save();
            GalleryImage image(string title, string parent = null, int sequence = 0)
            {
                var it = new GalleryImage { FolderName = config.FolderName, Title = title, ParentUUID = parent, Sequence = sequence };
                it.Save();
                return it;
            }
            var root = image("root");
            // Sequences are set so that the expected order, grandchild (1) before child (2),
            // differs from alphabetical order.
            var child = image("child", root.UUID, 2);
            image("grandchild", child.UUID, 1);
            image("other");
            // A request context is needed because the parent link is stored per HttpContext.
            host.Get<IHttpContextAccessor>().HttpContext = new DefaultHttpContext();
            host.Get<ModuleManager>().SetParentContentUUID("TreeGalleryConfig", root.UUID);

            using var ctx = RepositoryDbContext.Create("base");
            var service = host.Get<ConfigModuleDataService>();
            var data = await service.GetData<GalleryImage, TreeGalleryConfig>(config, ctx, parentUUID: root.UUID);
            // The root and the unrelated "other" are left out, and both levels below root come
            // back.
            Assert.Equal(new[] { "grandchild", "child" }, data.Select(it => it.Title));
            // With one level allowed, only the direct child remains.
            config.MaximumLevel = 1;
            Assert.Equal(new[] { "child" }, (await service.GetData<GalleryImage, TreeGalleryConfig>(config, ctx, parentUUID: root.UUID)).Select(it => it.Title));

            // With a custom filter and sort, root and grandchild come back despite MaximumLevel 1,
            // and only "other" is removed; the empty Property entry must not break sorting.
            var filtered = await service.GetData<GalleryImage, TreeGalleryConfig>(config, ctx, filter: (c, q) => q.Where(it => it.Title != "other"),
                dataSort: (c, q) => Task.FromResult(q.SortQuery(new ListOrderConfigItems { new() { Property = "" }, new() { Property = nameof(GalleryImage.Level), Ascending = false }, new() { Property = nameof(GalleryImage.Title) } })));
            // Level descending puts grandchild, child, root in that order.
            Assert.Equal(new[] { "grandchild", "child", "root" }, filtered.Select(it => it.Title));
        }

        [Fact]
        public void Articles_item_sets_up_config_and_detail_page_with_its_gallery()
        {
            var list = new DynamicPageItem { TypeName = "Articles" };
            var news = page("news", list);
            // Init writes the ModuleKey into the item's parameters and saves the config and the
            // detail page it needs.
            item("Articles").Init(news, list);

            // The key is built as TypeName-PageName: "Articles" and "news" give "Articles-news".
            Assert.Equal("Articles-news", list.Parameters["ModuleKey"]);
            var config = new ArticleConfig { SiteName = "base", ModuleKey = "Articles-news" }.AsActual();
            Assert.Equal(("Articles~news", "/news/{UserKey}", "base"), (config.FolderName, config.DetailUrlFormat, config.RepositoryName));
            var detail = host.Get<IPageManager>().Get(new Page(new Site("base"), "news/article-detail"));
            // The detail page is nested under the list page with route "#{UserKey}" and takes the
            // list page's layout "main".
            Assert.Equal(("#{UserKey}", PageUrlType.Nested, "main"), (detail.RouteUrl, detail.PageUrlType, detail.Layout));
            Assert.Equal(new[] { "ArticleDetail:Articles-news", "Gallery:Gallery-news-article-detail" }, detail.DynamicItems.Select(it => it.TypeName + ":" + it.Parameters["ModuleKey"]));
            // The detail page's gallery gets its own key from the page path and points back to the
            // article config through ParentConfig.
            Assert.Equal("ArticleConfig.Articles-news", new GalleryConfig { SiteName = "base", ModuleKey = "Gallery-news-article-detail" }.AsActual().ParentConfig);
        }

        [Fact]
        public void Page_items_take_unique_keys_keep_stored_configs_and_detail_needs_a_key()
        {
            // A config already stored under the key the first item will get, so Init must keep it
            // as it is.
            new FormPostedConfig { SiteName = "base", ModuleKey = "Form-contact", FolderName = "kept" }.Save();
            var first = new DynamicPageItem { TypeName = "Form" };
            var second = new DynamicPageItem { TypeName = "Form" };
            var contact = page("contact", first, second);
            item("Form").Init(contact, first);
            item("Form").Init(contact, second);
            // The second Form item on the same page gets "-1" appended because "Form-contact" is
            // taken.
            Assert.Equal(new object[] { "Form-contact", "Form-contact-1" }, new[] { first.Parameters["ModuleKey"], second.Parameters["ModuleKey"] });
            Assert.Equal("kept", new FormPostedConfig { SiteName = "base", ModuleKey = "Form-contact" }.AsActual().FolderName);
            Assert.Equal("Form~contact", new FormPostedConfig { SiteName = "base", ModuleKey = "Form-contact-1" }.AsActual().FolderName);

            var map = new DynamicPageItem { TypeName = "GoogleMap" };
            item("GoogleMap").Init(page("where", map), map);
            // Init fills in a default Address for a new map item.
            Assert.Equal("Městečko, Hlavní 1", map.Parameters["Address"]);

            var detail = new DynamicPageItem { TypeName = "ArticleDetail" };
            // An ArticleDetail item with no ModuleKey parameter makes Init throw a plain
            // Exception.
            Assert.Throws<Exception>(() => item("ArticleDetail").Init(page("d", detail), detail));
        }

        [Fact]
        public async Task StateService_sets_the_initial_state_with_its_mails_and_refuses_an_unknown_one()
        {
            new MailConfig { SiteName = "base", UUID = "notify", To = "office@example.com", Subject = "Nový {Name}" }.Save();
            // "gone" names no stored MailConfig, so only "notify" can produce a mail; "broken"
            // names an initial state absent from its States.
            new StateConfig { SiteName = "base", ModuleKey = "orders", InitialState = "new", States = [new() { Name = "new", MailConfigsUUIDs = ["gone", "notify"] }, new() { Name = "done" }] }.Save();
            new StateConfig { SiteName = "base", ModuleKey = "broken", InitialState = "missing", States = [new() { Name = "new" }] }.Save();
            var states = host.Get<StateService>();
            Assert.Equal(new[] { "broken", "orders" }, states.AllStateConfigs("base").Select(it => it.ModuleKey).Order());

            var form = new FormPosted { Name = "Jana", State = "done" };
            // The existing "done" is overwritten with the initial state, the content is saved, and
            // a mail is written to the pickup folder.
            await states.SetInitialState(form, "base", "orders");
            Assert.Equal("new", form.AsActual().State);
            // A single file shows the unknown mail UUID was skipped; the subject carries "{Name}"
            // replaced by "Jana", base64-encoded as UTF-8 in the header.
            Assert.Contains("Subject: =?utf-8?B?" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Nový Jana")), File.ReadAllText(Assert.Single(Directory.GetFiles(MessageService.PickupFolder))));
            // A config whose initial state is not among its states and a key with no config give
            // the same message.
            foreach (var key in new[] { "broken", "unknown" })
                Assert.Equal($"Initial state is not defined for modulekey: '{key}' site: 'base'", (await Assert.ThrowsAsync<Exception>(() => states.SetInitialState(form, "base", key))).Message);
        }

        [Fact]
        public async Task StateService_override_returning_false_stops_the_default_step()
        {
            host.Dispose();
            // The extra registration adds RefusingStateService as the FormPosted override for
            // StateService to pick up.
            host = new TestHost(new ServiceCollection().AddTransient<IStateService, RefusingStateService>());
            var config = new StateConfig { SiteName = "base", ModuleKey = "orders", InitialState = "new", States = [new() { Name = "new" }] };
            var form = new FormPosted { Name = "Jana" };
            await host.Get<StateService>().SaveNew(form, config);
            // Because the override returned false, the default step neither set a state nor saved
            // the form.
            Assert.Null(form.State);
            Assert.Null(form.AsActual());
            await host.Get<StateService>().ChangeState(form, config.States[0], "base");
            Assert.Null(form.State);
        }

        [Fact]
        public void TreeService_gives_the_categories_of_a_folder_with_their_paths_without_sort_orders()
        {
            var root = new Tree { Title = "Root", FolderName = "cats" }; root.Save();
            var child = new Tree { Title = "Child", FolderName = "cats", ParentTreeUUID = root.UUID }; child.Save();
            new Tree { Title = "Leaf", FolderName = "cats", ParentTreeUUID = child.UUID }.Save();
            new Tree { Title = "Elsewhere", FolderName = "tags" }.Save();

            // The result maps each tree of folder "cats" to its path joined by the separator;
            // "Elsewhere" is in another folder, and Order() is used because no sort order is
            // configured.
            var categories = host.Get<TreeService>().GetMultiCategories(new TreeConfig { FolderName = "cats" }, separator: " > ");
            Assert.Equal(new[] { "Root", "Root > Child", "Root > Child > Leaf" }, categories.Values.Order());
        }

        [Fact]
        public void ParameterService_searches_parameters_and_groups_values_of_existing_ones()
        {
            var color = new Parameter { Title = "Barva" }; color.Save();
            var size = new Parameter { Title = "Velikost" }; size.Save();
            var service = host.Get<ParameterService>();
            // A blank search returns every parameter, and "elik" matches inside "Velikost".
            Assert.Equal(new[] { "Barva", "Velikost" }, service.FiltrParameters(null, " ").Select(it => it.Title));
            Assert.Equal(new[] { "Velikost" }, service.FiltrParameters(null, "elik").Select(it => it.Title));

            ParameterValue value(string parameter, string v) => new() { ParameterUUID = parameter, Value = v };
            // Values are given out of parameter order, and one points to a parameter UUID that was
            // never saved.
            var product = new Product { Parameters = [value(size.UUID, "L"), value(color.UUID, "modrá"), value("deleted", "x"), value(color.UUID, "červená")] };
            // Field describes Product.Parameters for GetItems and is obtained from the Parameter
            // editor.
            var field = ((EditableBase<Parameter>)host.Get<IEditable<Parameter>>()).Field<Product>(it => it.Parameters);
            // Values are grouped per parameter, keeping their order inside a group, with Barva
            // before Velikost; the value with no saved parameter is dropped.
            Assert.Equal(new[] { "Barva:modrá,červená", "Velikost:L" }, service.GetItems(product, field).Select(it => it.Key.Title + ":" + string.Join(",", it.Value.Select(v => v.Value))));
            Assert.Empty(service.GetItems(new Product(), field));
        }

        [Fact]
        public async Task ArticleService_filter_model_drops_an_unreadable_cookie_and_may_live_in_the_request_only()
        {
            using var ctx = new ComponentHost();
            var http = new DefaultHttpContext();
            ctx.Services.GetRequiredService<IHttpContextAccessor>().HttpContext = http;
            // The cookie holds text that cannot be read as a model.
            http.Request.Headers.Cookie = "bad=" + Uri.EscapeDataString("{x");
            var articles = ctx.Services.GetRequiredService<ArticleService>();
            Assert.Null(await articles.GetFilterModel<ArticleFilterEvent>("bad"));
            // Besides returning null, the service answers with an emptied cookie of the same name.
            Assert.StartsWith("bad=;", http.Response.Headers.SetCookie.ToString());

            // With useCookies false the model is kept for the current request only, and no "af"
            // cookie is written.
            await articles.SetFilterModel(new ArticleFilterEvent { Year = 2023 }, "af", useCookies: false);
            var model = await articles.GetFilterModel<ArticleFilterEvent>("af");
            model.Year = 2000;
            // Changing the returned model does not reach the stored one: the next read still gives
            // 2023, with Key set to "af".
            Assert.Equal((2023, "af"), ((await articles.GetFilterModel<ArticleFilterEvent>("af")).Year, model.Key));
            Assert.DoesNotContain("af=", http.Response.Headers.SetCookie.ToString());
        }
    }

    /// <summary>A host's config under a parent tree (no config of the library implements IParentTreeConfig).</summary>
    public class TreeGalleryConfig : GalleryConfig, IParentTreeConfig
    {
        public string TreeConfig { get; set; }
        public bool AllowRoot { get; set; }
        public bool ShowCascade { get; set; }
        public string MultiCategoryKey { get; set; }
        /// <summary>
        /// WithParent and MaximumLevel are the members the data-pipeline test sets; the others keep
        /// their defaults there.
        /// </summary>
        public string WithParent { get; set; }
        public int? MaximumLevel { get; set; }
    }

    /// <summary>A per-schema override of FormPosted that takes every step over.</summary>
    public class RefusingStateService : IStateService
    {
        /// <summary>
        /// The key "FormPosted" selects this service for FormPosted content.
        /// </summary>
        public string _DependencyKey => "FormPosted";
        public int Priority => 1;
        public int CompareKey(string compareTo) => string.Compare(_DependencyKey, compareTo, StringComparison.Ordinal);
        /// <summary>
        /// Every step returns false, which the override test expects to stop StateService's own
        /// save, mail and state change.
        /// </summary>
        public Task<bool> SaveNew(ContentBase content, IStateConfig stateConfig) => Task.FromResult(false);
        public Task<bool> SendEmails(ContentBase content, State state, string siteName) => Task.FromResult(false);
        public Task<bool> ChangeState(ContentBase content, State newState, string siteName, bool sendMails, bool saveTarget) => Task.FromResult(false);
    }
}

namespace Elvavex.WebModules.Tests.Cards
{
    /// <summary>A content template named "Cards" by its namespace.</summary>
    public class CardsTemplate : ComponentBase, IDevComponentContent<GalleryModel>, IModuleContent
    {
        [Parameter] public GalleryModel Model { get; set; }
        [Parameter] public string ModuleKey { get; set; }
        /// <summary>
        /// The component test matches this exact markup, ModuleKey followed by the item titles
        /// joined by commas, so changes must keep both in step.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder b)
            => b.AddMarkupContent(0, $"<p class=\"cards\">{ModuleKey}: {string.Join(",", Model.Items.Select(it => it.Title))}</p>");
    }
}
