// Stand-in for the Elvavex CMS framework: pages and layouts of a site, stored as JSON files.
using System.Text.Json.Serialization;
using Elvavex.Config;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Microsoft.Extensions.Caching.Memory;

namespace Elvavex.Web
{
    /// <summary>Pages as "{site}/Pages/{FullName}.json", layouts as "{site}/Layouts/{Name}.json".</summary>
    public class WebConfigPaths : ConfigPaths
    {
        public override string GetPath(object service)
        {
            var itemType = ItemType(service);
            if (itemType == typeof(Page)) return "{0}/Pages/{1}.json";
            if (itemType == typeof(Layout)) return "{0}/Layouts/{1}.json";
            return base.GetPath(service);
        }
    }

    public interface IPageManager : IPersistableService<Page>
    {
        IEnumerable<Page> AllPages(Site site);
    }

    public class PageManager : FilePersistableServiceBase<Page>, IPageManager
    {
        /// <summary>Layouts whose name starts with this are sub-page layouts; the rest of the name is the module key.</summary>
        public const string SubPageLayoutPrefix = "SubPage-";

        private readonly IPersistableService<Layout> layoutService;

        public PageManager(ConfigSerializer serializer, ConfigPaths cfgPath, IMemoryCache cache, IPersistableService<Layout> layoutService) : base(serializer, cfgPath, cache)
        {
            this.layoutService = layoutService;
            useFullCache = true;
        }

        public IEnumerable<Page> AllPages(Site site) => All(new Page(site, "*"));

        /// <summary>
        /// Saves the page given by the dummy when its layout is a stored sub-page layout of its
        /// site and the site has no page of that full name yet. Returns the saved page, or null
        /// when nothing was created.
        /// </summary>
        public virtual Page CreateSubPages(Page dummy)
        {
            if (string.IsNullOrEmpty(dummy?.FullName) || dummy.Layout?.StartsWith(SubPageLayoutPrefix) != true) return null;
            if (layoutService.Get(new Layout(new Site(dummy.SiteName), dummy.Layout)) == null) return null;
            if (Get(dummy) != null) return null;
            Save(dummy);
            return dummy;
        }
    }
}

namespace Elvavex.Web.Models
{
    public class Page : ConfigBase, ISitePersistable
    {
        public Page()
        {
        }

        /// <summary>The page of the site with this full name ("*" for all pages of the site).</summary>
        public Page(Site site, string fullName)
        {
            SiteName = site?.FullName;
            FullName = fullName;
            Name = fullName?[(fullName.LastIndexOf(PathDelimiter) + 1)..];
        }

        /// <summary>The child page <paramref name="name"/> of <paramref name="parent"/>.</summary>
        public Page(Site site, string name, Page parent)
        {
            SiteName = site?.FullName ?? parent?.SiteName;
            Name = name;
            FullName = parent == null ? name : parent.FullName + PathDelimiter + name;
        }

        public string SiteName { get; set; }

        /// <summary>Own name, the last part of <see cref="FullName"/>.</summary>
        public string Name { get; set; }

        /// <summary>Names from the root page down, joined by <see cref="PathDelimiter"/>.</summary>
        public string FullName { get; set; }

        [JsonIgnore]
        public override string UUID
        {
            get => FullName;
            set
            {
                FullName = value;
                Name ??= value?[(value.LastIndexOf(PathDelimiter) + 1)..];
            }
        }

        [JsonIgnore]
        public string PathDelimiter => "/";

        /// <summary>The parent page (not loaded), null for a top-level page.</summary>
        [JsonIgnore]
        public Page Parent
        {
            get
            {
                var index = FullName?.LastIndexOf(PathDelimiter) ?? -1;
                return index <= 0 ? null : new Page(null, FullName[..index]) { SiteName = SiteName };
            }
        }

        /// <summary>The site's home page, served at the site path.</summary>
        public bool IsRootPage { get; set; }

        public string Layout { get; set; }

        public string PageTitle { get; set; }

        public PageType PageType { get; set; }

        public PageUrlType PageUrlType { get; set; }

        /// <summary>
        /// The page's URL part; "#{Name}" parts are route values (e.g. "#{UserKey}").
        /// Empty: the full name is used.
        /// </summary>
        public string RouteUrl { get; set; }

        public int MenuIndex { get; set; }

        public List<DynamicPageItem> DynamicItems { get; set; } = new();
    }

    public class Layout : ConfigBase, ISitePersistable
    {
        public Layout()
        {
        }

        public Layout(Site site, string name)
        {
            SiteName = site?.FullName;
            Name = name;
        }

        public string SiteName { get; set; }

        public string Name { get; set; }

        [JsonIgnore]
        public override string UUID
        {
            get => Name;
            set => Name = value;
        }
    }

    public enum PageType
    {
        /// <summary>A page made of dynamic page items.</summary>
        PageItem,
        /// <summary>A page the site's administrator manages.</summary>
        Admin,
    }

    public enum PageUrlType
    {
        /// <summary>The URL is the route (or the full name) from the site root.</summary>
        Absolute,
        /// <summary>The route is appended to the parent page's URL.</summary>
        Nested,
    }
}
