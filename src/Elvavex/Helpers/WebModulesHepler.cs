/*
 * Registers the web modules into dependency injection in a single extension call, which is meant
 * to run while the host's services are being set up. It adds: editors and file persistence for
 * each module configuration type; content types with their editables and builders; services for
 * states, SEO, sitemap, pages and modules. It also adds schema upgrades for articles and a static
 * sidebar entry. Nearly every registration is transient, so each resolve gets a new instance.
 */
using Blazor.IntersectionObserver;
using Elvavex.Common;
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Persistency;
using Elvavex.Services;
using Elvavex.Web;
using Elvavex.Web.Extensions;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.Web.Services.Mvc;
using Elvavex.Web.Services.Sitemap;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Components.Editors;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables;
using Elvavex.WebModules.Editables.Editors;
using Elvavex.WebModules.Editables.Options;
using Elvavex.WebModules.Helpers;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Elvavex.WebModules.Services.PageItemServices;
using Elvavex.WebModules.UploadLibrary;
using Elvavex.WebModules.UploadLibrary.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace Elvavex.Helpers;

/// <summary>
/// Static host for the service registration extension of the web modules.
/// </summary>
public static class WebModulesHepler
{
    /// <summary>
    /// Registruje do správce služeb implementace pro práci s modulem a jeho obsahem
    /// </summary>
    /// <param name="services">Zbírka služeb</param>
    /// <returns>Zbírka služeb</returns>
    public static IServiceCollection AddElvavexWebModules(this IServiceCollection services)
    {
        // Adds the embedded schema resources of this assembly whose names start with the given
        // namespace prefix.
        services.Configure<SchemaResourceOptions>(opts => opts.Add(typeof (WebModulesHepler).Assembly, "Elvavex.WebModules.Schemas.", 1));

        services.AddTransient<RepositorySelect>();
        services.AddTransient<PageSelect>();
        services.AddTransient<LayoutSelect>();

        services.AddTransient<ComponentContentService>();
        services.AddTransient<ContentComponentLookupOptions>();

        // Several implementations share the ICustomEditableControl contract, so a consumer
        // resolving an enumerable of it receives all of them.
        services.AddTransient<ICustomEditableControl, EditableControlService<MenuTypeEditor>>();
        services.AddTransient<ICustomEditableControl, EditableControlService<StatesEditor>>();
        services.AddTransient<ICustomEditableControl, EditableControlService<StatesConfigEditor>>();
        services.AddTransient<ICustomEditableControl, EditableControlService<ListOrderConfigItemsEditor>>();

        // Menu, article, gallery and tree configs use the generic module config editable, while
        // form, banner, state and popup configs have their own editable classes.
        services.AddTransient<IEditable<MenuConfig>, ModuleConfigEditable<MenuConfig>>();
        services.AddTransient<IEditable<ArticleConfig>, ModuleConfigEditable<ArticleConfig>>();
        services.AddTransient<IEditable<GalleryConfig>, ModuleConfigEditable<GalleryConfig>>();
        services.AddTransient<IEditable<FormPostedConfig>, FormPostedConfigEditable>();
        services.AddTransient<IEditable<TreeConfig>, ModuleConfigEditable<TreeConfig>>();
        services.AddTransient<IEditable<BannerConfig>, BannerConfigEditable>();
        services.AddTransient<IEditable<StateConfig>, StateConfigEditable>();
        services.AddTransient<IEditable<PopupConfig>, PopupConfigEditable>();

        // Every module configuration type listed here is persisted through the same file-based
        // persistable service.
        services.AddTransient<IPersistableService<MenuConfig>, FilePersistableServiceBase<MenuConfig>>();
        services.AddTransient<IPersistableService<ArticleConfig>, FilePersistableServiceBase<ArticleConfig>>();
        services.AddTransient<IPersistableService<GalleryConfig>, FilePersistableServiceBase<GalleryConfig>>();
        services.AddTransient<IPersistableService<FormPostedConfig>, FilePersistableServiceBase<FormPostedConfig>>();
        services.AddTransient<IPersistableService<TreeConfig>, FilePersistableServiceBase<TreeConfig>>();
        services.AddTransient<IPersistableService<BannerConfig>, FilePersistableServiceBase<BannerConfig>>();
        services.AddTransient<IPersistableService<StateConfig>, FilePersistableServiceBase<StateConfig>>();
        services.AddTransient<IPersistableService<PopupConfig>, FilePersistableServiceBase<PopupConfig>>();

        services.AddContentWithEditable<Menu, MenuEditable>();
        services.AddContentWithEditable<Article, ArticleEditable>();
        services.AddContentWithEditable<GalleryImage, GalleryImageEditable>();
        services.AddContentWithEditable<FormPosted, FormPostedEditable>();
        services.AddContentWithEditable<Tree, TreeEditable>();
        // Tree content gets a dedicated content builder in addition to its editable.
        services.AddTransient<IContentBuilder<Tree>, TreeContentBuilder>();
        
        services.AddContentWithEditable<Banner, BannerEditable>();
        services.AddContentWithEditable<Parameter, ParameterEditable>();
        services.AddContentWithEditable<ParameterValue, ParameterValueEditable>();
        
        services.AddContentWithEditable<Document, DocumentEditable>();
        

        // A temporary provider is built from the registrations so far, so IDatabaseHelper must
        // already be registered at this point; the using block disposes that provider once the
        // upgrades are added.
        using (var provider = services.BuildServiceProvider())
        {
            // Article schema upgrades are added as consecutive version steps, 0 to 1 and then 1 to
            // 2.
            provider.GetRequiredService<IDatabaseHelper>().AddSchemaUpgrade("Article", new FieldsVersionUpgrade(true, 0, 1));
            provider.GetRequiredService<IDatabaseHelper>().AddSchemaUpgrade("Article", new FieldsVersionUpgrade(true, 1, 2));
        }

        services.AddTransient<ICustomEditableControl, EditableControlService<StateFieldEditor>>();

        services.AddTransient<StateService>();
        services.AddTransient<KeyDependencyFactory<IStateService, string>>();

        // The SEO description falls back to the article text when the perex is null or empty; for
        // example, a perex of "" yields the text.
        services.AddTransient<ISeoModelService<Article>>(provider => new SeoModelService<Article>(it => it.Title, it => string.IsNullOrEmpty(it.Perex) ? it.Text : it.Perex, it => it.Image));

        // Trees take their title, description and image straight from their own fields, with no
        // fallback.
        services.AddTransient<ISeoModelService<Tree>>(provider => new SeoModelService<Tree>(it => it.Title, it => it.Text, it => it.Image));

        services.AddTransient<MenuManager>();
        services.AddTransient<PostedFormService>();
        services.AddTransient<ModuleManager>();
        
        services.AddTransient<ParameterService>();

        services.AddTransient<ConfigModuleDataService>();
        services.AddTransient<TreeService>();
        services.AddTransient<ArticleService>();

        services.AddTransient<ISitemapItemService, ArticleSitemapService>();

        // One ModulePageManager type backs three contracts; since it is transient, each contract
        // resolves to a separate instance.
        services.AddTransient<IPersistableService<Elvavex.Web.Models.Page>, ModulePageManager>();

        services.AddTransient<IPageManager, ModulePageManager>();
        services.AddTransient<PageManager, ModulePageManager>();

        // WebModulesConfigPaths is resolvable both as itself and as the base ConfigPaths.
        services.AddTransient<WebModulesConfigPaths>();
        services.AddTransient<ConfigPaths, WebModulesConfigPaths>();

        // Each item service registers its own dependencies through a static Register method that
        // receives the collection.
        ArticlesItemService.Register(services);
        ArticleFilterItemService.Register(services);
        ArticleDetailItemService.Register(services);
        GoogleMapItemService.Register(services);
        GalleryPageItemService.Register(services);
        FormPostedItemService.Register(services);
        services.AddIntersectionObserver();

        // SidebarService.ItemServices is a static list, so each call of this method appends
        // another FormSidebarService.
        SidebarService.ItemServices.Add(new FormSidebarService());


        services.AddTransient<IContentBuilder<ParameterValue>, ParameterValueContentBuilder>();

        // Returns the same collection so further registrations can be chained.
        return services;
    }
}
