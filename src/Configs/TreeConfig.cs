using System;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using Elvavex.Web.Helpers;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Configs;

public class TreeConfig : ContentConfigBase<Elvavex.WebModules.Models.Tree>
{
    public TreeType TreeType { get; set; }

    public TreeConfig()
    {
        FolderName = "Trees~default";
        HasDetail = true;
        // {UserKey} is filled from the tree node by its ToString format.
        DetailUrlFormat = "/tree/{UserKey}";
        Lightbox = true;
        LightboxWidth = 1280;
        LightboxHeight = 720;
        PreviewWidth = 356;
        PreviewHeight = 200;
        TreeType = TreeType.Expand;
    }

    /// <summary>
    /// Adds breadcrumbs from the root node down to this node, through recursion on ParentTree
    /// before adding itself. A cycle in ParentTree would recurse without end.
    /// </summary>
    public override async Task AddNavigation(NavigationService service, Site site, Tree content)
    {
        // the site passed in may be a super site that is not an instance of the actual site,
        // so it is resolved to the actual site first to avoid a failing cast in the navigation service
        site = site?.AsActual();
        if (site is not null && content is not null)
        {
            if (content.ParentTree is not null)
                await AddNavigation(service, site, content.ParentTree);

            var rootSite = site.GetRootSite();
            // On a language site that differs from the root site, the translated title is used in
            // the breadcrumb.
            if (!string.IsNullOrEmpty(site.Language) && rootSite is not null && rootSite.Language != site.Language)
                await service?.AddNavigation(content.UUID, content.GetTranslated(it => it.Title, site.Language), GetUrl(content, site).ToString(), 1, "tree");
            else
                await service?.AddNavigation(content.UUID, content.Title, GetUrl(content, site).ToString(), 1, "tree");
        }
    }
}
