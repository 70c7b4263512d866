using Elvavex.Web.Helpers;
using Elvavex.Web.Models;

namespace Elvavex.WebModules.Example;

/// <summary>What a URL of the site shows.</summary>
public enum FrontView
{
    Page,
    TreeDetail,
    Search,
    FormPosts,
    Products,
    NotFound,
}

/// <summary>
/// The CMS's routing: "/tree/{UserKey}", "/vysledky-hledani/{Term}", else the page whose URL fits
/// the path ("#{Name}" parts of a route take the path's part as route value "Name"). The
/// administrator also has "/admin/forms/{ModuleKey}" (a form's posts) and "/admin/products".
/// </summary>
public class FrontRoute
{
    public FrontView View { get; private init; }

    public Page Page { get; private init; }

    public Dictionary<string, object> RouteValues { get; private init; } = new(StringComparer.OrdinalIgnoreCase);

    public static FrontRoute Resolve(string path, IEnumerable<Page> pages, bool admin = false)
    {
        var parts = split(path).Select(Uri.UnescapeDataString).ToArray();
        if (admin && parts.Length == 3 && parts[0] == "admin" && parts[1] == "forms")
            return new FrontRoute { View = FrontView.FormPosts, RouteValues = { ["ModuleKey"] = parts[2] } };
        if (admin && parts.Length == 2 && parts[0] == "admin" && parts[1] == "products")
            return new FrontRoute { View = FrontView.Products };
        if (parts.Length == 2 && parts[0] == "tree")
            return new FrontRoute { View = FrontView.TreeDetail, RouteValues = { ["UserKey"] = parts[1] } };
        if (parts.Length == 2 && parts[0] == "vysledky-hledani")
            return new FrontRoute { View = FrontView.Search, RouteValues = { ["Term"] = parts[1] } };

        FrontRoute best = null;
        foreach (var page in pages.Where(it => it.PageType == PageType.PageItem))
        {
            var pattern = split(page.GetPageUrl());
            if (pattern.Length != parts.Length) continue;
            var route = new FrontRoute { View = FrontView.Page, Page = page };
            var fits = true;
            for (var i = 0; i < parts.Length && fits; i++)
            {
                var name = pattern[i].TrimStart('#');
                if (name.StartsWith('{') && name.EndsWith('}')) route.RouteValues[name[1..^1]] = parts[i];
                else fits = string.Equals(pattern[i], parts[i], StringComparison.OrdinalIgnoreCase);
            }
            // A page with fewer route values (more fixed parts) wins.
            if (fits && (best == null || route.RouteValues.Count < best.RouteValues.Count)) best = route;
        }
        return best ?? new FrontRoute { View = FrontView.NotFound };
    }

    private static string[] split(string path) => (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
}
