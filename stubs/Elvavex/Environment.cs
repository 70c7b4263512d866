// Stand-in for the Elvavex CMS framework: the application environment (services, paths).
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex;

public static class Environment
{
    private static EnvironmentInfo current;

    /// <summary>The root service provider; the host sets it after building the provider.</summary>
    public static IServiceProvider Services { get; set; }

    public static EnvironmentInfo Current
    {
        get => current ?? throw new InvalidOperationException("The Elvavex environment is not set up: call AddElvavexPersistence first.");
        internal set => current = value;
    }

    public static string NewLine => System.Environment.NewLine;

    /// <summary>
    /// Resolves from the current request's services when there is a request, else from
    /// <see cref="Services"/>. A key "a.b" finds the service keyed "a.b", else the one keyed "b".
    /// Returns default when <paramref name="required"/> is false and nothing is found.
    /// </summary>
    public static T GetService<T>(string key = null, bool required = true)
    {
        var root = Services ?? throw new InvalidOperationException("Elvavex.Environment.Services is not set.");
        var provider = root.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? root;
        object service;
        if (key == null)
            service = provider.GetService(typeof(T));
        else
        {
            var keyed = (IKeyedServiceProvider)provider;
            service = keyed.GetKeyedService(typeof(T), key);
            var lastDot = key.LastIndexOf('.');
            if (service == null && lastDot >= 0)
                service = keyed.GetKeyedService(typeof(T), key[(lastDot + 1)..]);
        }
        if (service == null && required)
            throw new InvalidOperationException($"No service for type '{typeof(T)}'" + (key == null ? "." : $" with key '{key}'."));
        return service == null ? default : (T)service;
    }
}

public class EnvironmentInfo
{
    public EnvironmentInfo(string dataFolder, string webRoot)
    {
        DataFolder = Path.GetFullPath(dataFolder);
        WebRoot = Path.GetFullPath(webRoot);
    }

    /// <summary>Folder of the stored configs and databases.</summary>
    public string DataFolder { get; }

    public string WebRoot { get; }

    /// <summary>"/x/y" (or "~/x/y", query string ignored) → file path "x/y" under the web root.</summary>
    public string MapVirtualPath(string virtualPath)
    {
        var path = virtualPath.Split('?', '#')[0].TrimStart('~').TrimStart('/', '\\');
        var full = Path.GetFullPath(Path.Combine(WebRoot, path));
        if (full != WebRoot && !full.StartsWith(WebRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
            throw new ArgumentException($"'{virtualPath}' lies outside the web root.", nameof(virtualPath));
        return full;
    }
}
