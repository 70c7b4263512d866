// Stand-in for the Elvavex CMS framework: sites.
using System.Text.Json.Serialization;
using Elvavex.Config;
using Elvavex.Persistency;
using Microsoft.Extensions.Caching.Memory;

namespace Elvavex.Sites;

/// <summary>
/// A site, stored as "Sites/{FullName}.json". A sub-site's full name is its parent's full name,
/// "~" and its own name (e.g. "base~en").
/// </summary>
public class Site : ConfigBase
{
    private const char Delimiter = '~';

    public Site()
    {
    }

    public Site(string name)
    {
        FullName = name;
    }

    public string FullName { get; set; }

    [JsonIgnore]
    public string Name => FullName?[(FullName.LastIndexOf(Delimiter) + 1)..];

    [JsonIgnore]
    public override string UUID
    {
        get => FullName;
        set => FullName = value;
    }

    /// <summary>Name of the repository holding the site's contents.</summary>
    public string Repository { get; set; }

    /// <summary>URL path the site is served under, e.g. "/en/"; empty for the root.</summary>
    public string SitePath { get; set; }

    public string Language { get; set; }

    /// <summary>The stored site at the top of this site's full name (this site for a root site).</summary>
    public Site GetRootSite()
    {
        var rootName = FullName?.Split(Delimiter)[0];
        if (rootName == FullName && !IsDummy) return this;
        var service = Environment.GetService<IPersistableService<Site>>(required: false);
        return service?.Get(new Site(rootName)) ?? (rootName == FullName ? this : null);
    }
}

public interface ISiteManager
{
    IEnumerable<Site> AllSites();
}

public class SiteManager : FilePersistableServiceBase<Site>, ISiteManager
{
    public SiteManager(ConfigSerializer serializer, ConfigPaths cfgPath, IMemoryCache cache) : base(serializer, cfgPath, cache)
    {
        useFullCache = true;
    }

    public IEnumerable<Site> AllSites() => All(new Site("*"));
}
