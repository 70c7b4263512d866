// Stand-in for the Elvavex CMS framework: page URLs.
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;

namespace Elvavex.Web.Helpers;

public static class PageHelper
{
    /// <summary>
    /// URL of the page, prefixed with the site path when a site is given. Each property of
    /// <paramref name="routeValues"/> fills the "#{Name}" or "{Name}" part of the route, or else
    /// goes to the query string; values are put in as given (the caller escapes them).
    /// </summary>
    public static string GetPageUrl(this Page page, Site site = null, object routeValues = null)
    {
        var url = pagePath(page);
        var query = new List<string>();
        foreach (var property in routeValues?.GetType().GetProperties() ?? [])
        {
            var value = property.GetValue(routeValues)?.ToString() ?? "";
            var placeholder = "{" + property.Name + "}";
            if (url.Contains("#" + placeholder)) url = url.Replace("#" + placeholder, value);
            else if (url.Contains(placeholder)) url = url.Replace(placeholder, value);
            else query.Add(property.Name + "=" + value);
        }
        if (!string.IsNullOrEmpty(site?.SitePath)) url = site.SitePath.TrimEnd('/') + "/" + url.TrimStart('/');
        return query.Count == 0 ? url : url + (url.Contains('?') ? "&" : "?") + string.Join("&", query);
    }

    private static string pagePath(Page page)
    {
        if (page.IsRootPage) return "/";
        var route = (string.IsNullOrEmpty(page.RouteUrl) ? null : page.RouteUrl.Trim('/'));
        var parent = page.Parent;
        if (page.PageUrlType != PageUrlType.Nested || parent == null)
            return "/" + (route ?? page.FullName.Replace(page.PathDelimiter, "/"));
        parent = Environment.GetService<IPersistableService<Page>>(required: false)?.Get(parent) ?? parent;
        return pagePath(parent).TrimEnd('/') + "/" + (route ?? page.Name);
    }
}
