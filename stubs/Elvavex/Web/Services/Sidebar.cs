// Stand-in for the Elvavex CMS framework: the admin sidebar that modules add their links to.
using Elvavex.Web.Models.SideBar;

namespace Elvavex.Web.Models.SideBar
{
    /// <summary>Gives items of the admin sidebar; services with a lower Order come first.</summary>
    public interface ISidebarItemService
    {
        int Order { get; }

        IEnumerable<SidebarItem> GetSidebarItems();
    }

    public class SidebarItem
    {
        public string Icon { get; set; }

        public string Text { get; set; }

        /// <summary>The link (relative to the app's base URL).</summary>
        public string To { get; set; }

        public List<SidebarItem> SubItems { get; set; } = new();
    }
}

namespace Elvavex.Web.Services
{
    public class SidebarService
    {
        /// <summary>The services that give the sidebar's items (modules add theirs at start-up).</summary>
        public static List<ISidebarItemService> ItemServices { get; } = new();

        /// <summary>The items of every service, by the services' Order.</summary>
        public static IEnumerable<SidebarItem> GetSidebarItems()
        {
            List<ISidebarItemService> services;
            lock (ItemServices) services = ItemServices.ToList();
            return services.OrderBy(it => it.Order).SelectMany(it => it.GetSidebarItems() ?? []).ToList();
        }
    }
}
