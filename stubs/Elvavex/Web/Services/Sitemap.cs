// Stand-in for the Elvavex CMS framework: the site map that the modules add their URLs to.
using System.Xml.Linq;
using Elvavex.Sites;

namespace Elvavex.Web.Services.Sitemap;

/// <summary>Adds the URLs of a module's contents to the site map.</summary>
public interface ISitemapItemService
{
    void UpdateSitemap(SitemapModel sitemap);
}

public class SitemapItemModel
{
    /// <summary>The URL, absolute or from the site root.</summary>
    public string Url { get; set; }

    public DateTime? LastModified { get; set; }
}

public class SitemapModel
{
    private readonly List<SitemapItemModel> items = new();

    public SitemapModel(Site site)
    {
        Site = site;
    }

    public Site Site { get; }

    public IReadOnlyList<SitemapItemModel> SitemapItems => items;

    public void AddSitemapItem(SitemapItemModel item)
    {
        ArgumentNullException.ThrowIfNull(item);
        items.Add(item);
    }

    /// <summary>The sitemap XML (sitemaps.org schema); URLs from the site root are joined to <paramref name="baseUri"/>.</summary>
    public string ToXml(Uri baseUri)
    {
        XNamespace ns = "http://www.sitemaps.org/schemas/sitemap/0.9";
        var urlset = new XElement(ns + "urlset",
            items.Select(it =>
            {
                var url = new XElement(ns + "url", new XElement(ns + "loc", new Uri(baseUri, it.Url).AbsoluteUri));
                if (it.LastModified.HasValue)
                    url.Add(new XElement(ns + "lastmod", it.LastModified.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
                return url;
            }));
        return new XDocument(new XDeclaration("1.0", "utf-8", null), urlset).Declaration + "\n" + urlset;
    }
}
