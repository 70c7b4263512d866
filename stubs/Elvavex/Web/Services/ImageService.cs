// Stand-in for the Elvavex CMS framework: images of the web root and the URLs of their sized copies.
namespace Elvavex.Web.Services;

public class ImageService
{
    /// <summary>True when the URL names a file under the web root ("/x/y.jpg", query ignored).</summary>
    public bool ImageExist(string url)
    {
        if (string.IsNullOrWhiteSpace(url) || !isLocal(url)) return false;
        try
        {
            return File.Exists(Environment.Current.MapVirtualPath(url));
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// The URL of the image sized to fit <paramref name="width"/> × <paramref name="height"/>
    /// (0: free): the image URL with "width" and "height" query values.
    /// </summary>
    public string GetCachedImageUrl(string url, int width, int height) => SizedUrl(url, width, height, false);

    internal static string SizedUrl(string url, int width, int height, bool crop)
    {
        if (string.IsNullOrEmpty(url) || !isLocal(url)) return url;
        var query = new List<string>();
        if (width > 0) query.Add("width=" + width);
        if (height > 0) query.Add("height=" + height);
        if (crop && width > 0 && height > 0) query.Add("mode=crop");
        if (query.Count == 0) return url;
        return url + (url.Contains('?') ? "&" : "?") + string.Join("&", query);
    }

    private static bool isLocal(string url)
        => !url.Contains("://") && !url.StartsWith("//") && !url.StartsWith("data:", StringComparison.OrdinalIgnoreCase);
}
