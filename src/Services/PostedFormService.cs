/*
 * Builds the admin sidebar entry for forms. Across all sites it collects FormPostedConfig modules
 * with SaveForm set and, if any exist, yields one group item with a link per form. Both managers
 * are resolved lazily on the first enumeration.
 */
using Elvavex.Common;
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.WebModules.Configs;
using Elvavex.Web.Models;
using Elvavex.Web.Models.SideBar;
using Elvavex.Web.Services;
using System.Linq;

namespace Elvavex.WebModules.Services
{
	public class PostedFormService
	{
	}

	public class FormSidebarService : ISidebarItemService, IKeyService<string>
	{
		public int Order { get; private set; } = 20;

		private ModuleManager moduleManager;
		private ISiteManager siteManager;
		public IEnumerable<SidebarItem> GetSidebarItems()
		{
			if (moduleManager == null) moduleManager = Environment.GetService<ModuleManager>();
			if (siteManager == null) siteManager = Environment.GetService<ISiteManager>();
			var modules = siteManager.AllSites().SelectMany(site =>
					moduleManager.All(site.FullName)
						.Where(it => it is FormPostedConfig)
						.Cast<FormPostedConfig>()
						.Where(it => it.SaveForm))
				;

			if (modules.Any())
			{
				yield return new SidebarItem()
				{
					Icon = "fas fa-layer-group",
					Text = "Formuláře",
					SubItems = modules.Select(it => new SidebarItem()
					{
						Text = string.IsNullOrEmpty(it.MenuTitle) ? it.ModuleKey : it.MenuTitle,
						To = it.SiteName == "base" ? $"admin/forms/{it.ModuleKey}" : $"admin/forms/{it.SiteName}/{it.ModuleKey}"
					}).ToList()
				};
			}
		}

		public virtual string _DependencyKey { get; } = "Form";

		public int Priority { get; } = 1;

		/// <summary>
		/// A result of zero means this service's key equals the given one.
		/// </summary>
		public int CompareKey(string compareTo) => this._DependencyKey.CompareTo(compareTo);
	}
}
