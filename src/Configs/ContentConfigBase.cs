/*
 * Holds settings shared by content module configs: storage folder, detail URL format, preview and
 * lightbox sizes, paging and ordering. GetUrl formats a content item into a detail URL and
 * prefixes the site path, and AddNavigation is a no-op hook that derived configs override to add
 * navigation entries.
 */
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Editables;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Configs;

public abstract class ContentConfigBase<T> : ModuleConfigBase, IModuleContentConfig where T : ContentBase
{
    public string RepositoryName { get; set; }
    public string FolderName { get; set; }
    
    public bool HasDetail { get; set; }
    public string DetailUrlFormat { get; set; }
    public int PreviewWidth { get; set; }
    public int PreviewHeight { get; set; }
    public bool Lightbox { get; set; }
    public int LightboxWidth{ get; set; }
    public int LightboxHeight{ get; set; }

    public virtual MarkupString GetUrl(T obj, Site site)
    {
        // The item formats itself with DetailUrlFormat, so the placeholders it resolves depend on
        // the content type.
        string url = obj.ToString(DetailUrlFormat);
        // Joins with exactly one slash: site path "/cz/" and "/news/5" give "/cz/news/5"; with no
        // site path the formatted URL is returned unchanged.
        if (!string.IsNullOrEmpty(site?.SitePath)) url = site.SitePath.TrimEnd('/') + "/" + url.TrimStart('/');
        return new MarkupString(url);
    }

    /// <summary>
    /// Default does nothing and completes at once.
    /// </summary>
    public virtual Task AddNavigation(NavigationService service, Site site, T content) => Task.CompletedTask;

    //pokud je PageSize = 0 - nepoužívá se stránkování
    public int PageSize { get; set; } = 0;
    public string PageParamName { get; set; } = "page";
    public PaggingType PaggingType { get; set; } = PaggingType.None;
    public int DataCount { get; set; } = 0;
    public ListOrderConfigItems Orders { get; set; } //List of elements ListOrderConfigItem
    public bool HideOnEmpty { get; set; } = false; // pokud je dostupný požadovaný počet aktualit a ten se nepoužívá pro dlaší stránky - hide
}
