// Stand-in for the Elvavex CMS framework: visitor state kept in cookies.
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;

namespace Elvavex.Web.Services;

/// <summary>Values of the visitor kept in cookies, as JSON.</summary>
public interface IStateManager
{
    /// <summary>
    /// The cookie's value, or <paramref name="defaultValue"/> when there is none. A value that cannot
    /// be read as <typeparamref name="T"/> throws a JsonException, or gives the default when
    /// <paramref name="throwOnError"/> is false.
    /// </summary>
    Task<T> GetCookieAsync<T>(string key, T defaultValue = default, bool throwOnError = true);

    Task SetCookieAsync<T>(string key, T value, Action<CookieOptions> configure = null);

    Task DeleteCookieAsync(string key);
}

/// <summary>
/// Reads the cookies of the request while a response is being prepared (prerendering) and writes them
/// to that response; in the interactive circuit it reads and writes <c>document.cookie</c> through the
/// JS functions of <c>_content/Elvavex/elvavex.js</c>. Values written in this scope are read back
/// from memory.
/// </summary>
public class CookieStateManager : IStateManager
{
    private readonly HttpContextService contextService;
    private readonly IJSRuntime jsRuntime;
    private readonly Dictionary<string, string> written = new(StringComparer.Ordinal);

    public CookieStateManager(HttpContextService contextService, IJSRuntime jsRuntime)
    {
        this.contextService = contextService;
        this.jsRuntime = jsRuntime;
    }

    /// <summary>The HTTP context while its response can still take cookies; null in the circuit.</summary>
    private HttpContext openContext()
    {
        var context = contextService.GetContext();
        return context != null && !context.Response.HasStarted ? context : null;
    }

    public async Task<T> GetCookieAsync<T>(string key, T defaultValue = default, bool throwOnError = true)
    {
        var json = await readRaw(key);
        if (string.IsNullOrEmpty(json)) return defaultValue;
        try
        {
            return JsonSerializer.Deserialize<T>(json);
        }
        catch (JsonException) when (!throwOnError)
        {
            return defaultValue;
        }
    }

    public async Task SetCookieAsync<T>(string key, T value, Action<CookieOptions> configure = null)
    {
        var options = new CookieOptions { Path = "/", SameSite = SameSiteMode.Lax };
        configure?.Invoke(options);
        var json = JsonSerializer.Serialize(value);
        lock (written) written[key] = json;

        var context = openContext();
        if (context != null)
        {
            context.Response.Cookies.Append(key, json, options);
            return;
        }
        var maxAge = options.MaxAge ?? (options.Expires.HasValue ? options.Expires.Value - DateTimeOffset.Now : null);
        await jsRuntime.InvokeVoidAsync("elvavex.setCookie", key, json,
            maxAge.HasValue ? (long?)Math.Max(0, (long)maxAge.Value.TotalSeconds) : null,
            options.Path, options.Domain, options.Secure, options.SameSite.ToString());
    }

    public async Task DeleteCookieAsync(string key)
    {
        lock (written) written[key] = null;
        var context = openContext();
        if (context != null)
        {
            context.Response.Cookies.Delete(key, new CookieOptions { Path = "/" });
            return;
        }
        await jsRuntime.InvokeVoidAsync("elvavex.deleteCookie", key, "/");
    }

    private async Task<string> readRaw(string key)
    {
        lock (written)
            if (written.TryGetValue(key, out var value)) return value;

        var context = openContext();
        if (context != null) return context.Request.Cookies[key];

        var cookies = await jsRuntime.InvokeAsync<Dictionary<string, string>>("elvavex.getCookies");
        return cookies != null && cookies.TryGetValue(key, out var cookie) ? cookie : null;
    }
}
