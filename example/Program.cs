using System.Text;
using Elvavex;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Sitemap;
using Elvavex.WebModules.Example;
using Elvavex.WebModules.Example.Components;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
var contentRoot = builder.Environment.ContentRootPath;
var dataFolder = Path.Combine(contentRoot, builder.Configuration["Elvavex:DataFolder"] ?? "App_Data");
// The files of the contents (uploaded photos, the gallery's zip) live in the data folder, not in the
// example's own wwwroot; app.UseStaticFiles below serves them, also those uploaded while it runs.
var webRoot = Path.Combine(dataFolder, "wwwroot");
Directory.CreateDirectory(webRoot);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<CircuitHandler, CircuitServicesHandler>();
builder.Services.AddSingleton(new HostSettings("base",
    builder.Configuration.GetValue("Elvavex:Admin", false),
    builder.Configuration.GetValue("Elvavex:SysAdmin", false)));
builder.Services.AddElvavexFramework(dataFolder, webRoot);
builder.Services.AddElvavexWebModules();
builder.Services.AddSiteContents();

var app = builder.Build();
Elvavex.Environment.Services = app.Services;
SiteSetup.CopySeed(Path.Combine(AppContext.BaseDirectory, "Seed"), dataFolder);
SiteSetup.SeedMenu(Path.Combine(AppContext.BaseDirectory, "Seed", "base", "MainMenu.json"));
SiteSetup.InitPageItems(app.Services);
SiteSetup.CreateTreeViews(app.Services);

// A page that answers 404 (HttpContextService.NotFound404) is rendered again as the site's "not found" page.
app.UseStatusCodePagesWithReExecute("/not-found", createScopeForStatusCodePages: true);
// The site is Czech (dates, month names of the article filter), whatever the machine's culture.
app.UseRequestLocalization(new RequestLocalizationOptions().SetDefaultCulture("cs-CZ").AddSupportedCultures("cs-CZ").AddSupportedUICultures("cs-CZ"));
// Before routing: once the pages' catch-all route has matched, static files would not be served.
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(webRoot) });
app.UseRouting();
app.UseAntiforgery();
app.MapStaticAssets();

// The site map: the site's pages without route values, then what every module adds.
app.MapGet("/sitemap.xml", (HttpContext context, HostSettings settings, IPageManager pageManager, IEnumerable<ISitemapItemService> itemServices) =>
{
    var site = new Site(settings.SiteName).AsActual();
    var sitemap = new SitemapModel(site);
    foreach (var page in pageManager.AllPages(site).Where(it => it.PageType == PageType.PageItem).OrderBy(it => it.MenuIndex))
    {
        var url = page.GetPageUrl(site);
        if (!url.Contains('{')) sitemap.AddSitemapItem(new SitemapItemModel { Url = url });
    }
    foreach (var service in itemServices) service.UpdateSitemap(sitemap);
    var baseUri = new Uri($"{context.Request.Scheme}://{context.Request.Host}{context.Request.PathBase}/");
    return Results.Text(sitemap.ToXml(baseUri), "application/xml", Encoding.UTF8);
});

app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
