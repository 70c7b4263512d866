// Stand-in for the Elvavex CMS framework: <img> markup of a sized image.
using System.Net;
using System.Text;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Helpers;

public static class ImageTagHelper
{
    /// <summary>An image tag of <paramref name="url"/> sized to <paramref name="width"/> × <paramref name="height"/> (cut to it with <paramref name="crop"/>).</summary>
    public static ImageTag Create(string url, int width, int height, string alt = null, string title = null, bool crop = false)
        => new(url, width, height, alt, title, crop);
}

public class ImageTag
{
    private readonly string url;
    private readonly int width;
    private readonly int height;
    private readonly string alt;
    private readonly bool crop;
    private string title;

    internal ImageTag(string url, int width, int height, string alt, string title, bool crop)
    {
        this.url = url;
        this.width = width;
        this.height = height;
        this.alt = alt;
        this.title = title;
        this.crop = crop;
    }

    public ImageTag SetTitle(string title)
    {
        this.title = title;
        return this;
    }

    /// <summary>The &lt;img&gt; element; nothing without a URL.</summary>
    public MarkupString Render()
    {
        if (string.IsNullOrEmpty(url)) return new MarkupString("");
        var html = new StringBuilder("<img src=\"")
            .Append(WebUtility.HtmlEncode(ImageService.SizedUrl(url, width, height, crop)))
            .Append("\" alt=\"").Append(WebUtility.HtmlEncode(alt ?? "")).Append('"');
        if (!string.IsNullOrEmpty(title)) html.Append(" title=\"").Append(WebUtility.HtmlEncode(title)).Append('"');
        if (crop && width > 0) html.Append(" width=\"").Append(width).Append('"');
        if (crop && height > 0) html.Append(" height=\"").Append(height).Append('"');
        html.Append(" loading=\"lazy\">");
        return new MarkupString(html.ToString());
    }
}
