// Stand-in for the Elvavex CMS framework: persistence of configs, sites, pages and repositories as JSON files.
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Models;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Persistency;

public interface IPersistable
{
    string UUID { get; set; }

    /// <summary>True until the item is saved or loaded from the store.</summary>
    bool IsDummy { get; }
}

public interface ISitePersistable : IPersistable
{
    string SiteName { get; set; }
}

public interface ISitePersistableWithParent : ISitePersistable
{
    Site Site { get; }
}

public interface IPersistableService<T> where T : IPersistable
{
    /// <summary>The stored item with the dummy's site and UUID, or null when none is stored.</summary>
    T Get(T dummy);

    /// <summary>Every stored item of the dummy's site; the dummy's UUID is "*".</summary>
    IEnumerable<T> All(T dummy);

    void Save(T item);

    void Delete(T item);
}

/// <summary>
/// Stores each item as one JSON file under <c>Environment.Current.DataFolder</c>, at the path
/// <see cref="ConfigPaths.GetPath"/> gives for this service ("{0}" site name, "{1}" UUID).
/// Items are read back as the runtime type of the dummy they are asked with.
/// </summary>
public class FilePersistableServiceBase<T> : IPersistableService<T> where T : IPersistable
{
    private const string CachePrefix = "Elvavex.Persistency:";
    private readonly ConfigSerializer serializer;
    private readonly ConfigPaths cfgPath;
    private readonly IMemoryCache cache;

    /// <summary>
    /// When true, the files of a folder are read once and kept in the memory cache; saves and
    /// deletes through any service drop that cache entry.
    /// </summary>
    protected bool useFullCache;

    public FilePersistableServiceBase(ConfigSerializer serializer, ConfigPaths cfgPath, IMemoryCache cache)
    {
        this.serializer = serializer;
        this.cfgPath = cfgPath;
        this.cache = cache;
    }

    public virtual T Get(T dummy)
    {
        if (dummy == null || string.IsNullOrEmpty(dummy.UUID)) return default;
        var (folder, prefix, suffix) = location(dummy);
        var fileName = prefix + Uri.EscapeDataString(dummy.UUID) + suffix;
        string json;
        if (useFullCache)
            readFolder(folder, prefix, suffix).TryGetValue(fileName, out json);
        else
        {
            var file = Path.Combine(folder, fileName);
            json = File.Exists(file) ? File.ReadAllText(file) : null;
        }
        return json == null ? default : load(json, dummy.GetType(), dummy.UUID);
    }

    public virtual IEnumerable<T> All(T dummy)
    {
        var (folder, prefix, suffix) = location(dummy);
        var files = readFolder(folder, prefix, suffix);
        return files.OrderBy(it => it.Key, StringComparer.Ordinal)
            .Select(it => load(it.Value, dummy.GetType(), Uri.UnescapeDataString(it.Key[prefix.Length..^suffix.Length])))
            .ToList();
    }

    public virtual void Save(T item)
    {
        if (string.IsNullOrEmpty(item.UUID)) throw new ArgumentException("An item without UUID cannot be saved.", nameof(item));
        var (folder, prefix, suffix) = location(item);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, prefix + Uri.EscapeDataString(item.UUID) + suffix), serializer.Serialize(item));
        cache.Remove(CachePrefix + folder);
        if (item is ConfigBase config) config.IsDummy = false;
    }

    public virtual void Delete(T item)
    {
        var (folder, prefix, suffix) = location(item);
        var file = Path.Combine(folder, prefix + Uri.EscapeDataString(item.UUID) + suffix);
        if (File.Exists(file)) File.Delete(file);
        cache.Remove(CachePrefix + folder);
        if (item is ConfigBase config) config.IsDummy = true;
    }

    private T load(string json, Type type, string uuid)
    {
        var item = (T)serializer.Deserialize(json, type);
        if (string.IsNullOrEmpty(item.UUID)) item.UUID = uuid;
        if (item is ConfigBase config) config.IsDummy = false;
        return item;
    }

    /// <summary>The full folder and the file name around the UUID for the item's site.</summary>
    private (string folder, string prefix, string suffix) location(T item)
    {
        var siteName = (item as ISitePersistable)?.SiteName ?? "";
        var relative = string.Format(cfgPath.GetPath(this), siteName, "*").TrimStart('/', '\\');
        var full = Path.GetFullPath(Path.Combine(Environment.Current.DataFolder, relative));
        var fileName = Path.GetFileName(full);
        var star = fileName.IndexOf('*');
        return (Path.GetDirectoryName(full), fileName[..star], fileName[(star + 1)..]);
    }

    /// <summary>File name → JSON of every file of the folder that fits the name pattern.</summary>
    private Dictionary<string, string> readFolder(string folder, string prefix, string suffix)
    {
        Dictionary<string, string> read()
        {
            if (!Directory.Exists(folder)) return new Dictionary<string, string>();
            return Directory.EnumerateFiles(folder, prefix + "*" + suffix)
                .ToDictionary(it => Path.GetFileName(it), File.ReadAllText);
        }
        if (!useFullCache) return read();
        return cache.GetOrCreate(CachePrefix + folder, _ => read());
    }
}

public static class PersistenceServiceCollectionExtensions
{
    /// <summary>
    /// Registers the JSON file stores of configs, sites, pages, layouts and repositories, and
    /// sets <c>Environment.Current</c> to the given data folder and web root.
    /// </summary>
    public static IServiceCollection AddElvavexPersistence(this IServiceCollection services, string dataFolder, string webRoot)
    {
        Environment.Current = new EnvironmentInfo(dataFolder, webRoot);
        services.AddHttpContextAccessor();
        services.AddMemoryCache();
        services.AddSingleton<ConfigSerializer>();
        services.AddTransient<ConfigPaths, WebConfigPaths>();
        services.AddTransient<ISiteManager, SiteManager>();
        services.AddTransient<IPersistableService<Site>, SiteManager>();
        services.AddTransient<IPersistableService<Repository>, FilePersistableServiceBase<Repository>>();
        services.AddTransient<IPersistableService<Layout>, FilePersistableServiceBase<Layout>>();
        services.AddTransient<PageManager>();
        services.AddTransient<IPageManager, PageManager>();
        services.AddTransient<IPersistableService<Page>, PageManager>();
        return services;
    }
}
