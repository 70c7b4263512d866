/*
 * Gives a form item on a dynamic page its ModuleKey and a FormPostedConfig. When the item has no
 * key, Init derives one that is unique among form items on the same page, stores it on the item,
 * and creates the config with its folder if none is stored yet. Register adds the service to DI
 * only, without a page type entry.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Configs;
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace Elvavex.WebModules.Services
{
	public class FormPostedItemService : PageItemServiceBase<DevForm>
	{
		public const string ServiceKey = "Form";

		public override string _DependencyKey => ServiceKey;

		public FormPostedItemService()
		{
			AddDefaultParameter("ModuleKey", "ModuleKey", EditFieldType.SingleLineText, "");
		}

		public static void Register(IServiceCollection services)
		{
			services.AddTransient<FormPostedItemService>();
			services.AddTransient<IPageItemKeyService, FormPostedItemService>();
		}

		public override void Init(Page page, DynamicPageItem item)
		{
			base.Init(page, item);
			var parName = "ModuleKey";
			var moduleKey = item.Parameters.GetValue<string>(parName);

			if (string.IsNullOrEmpty(moduleKey))
			{
				var site = new Site(page.SiteName).AsActual();
				// Unlike the gallery and article keys, this uses the raw page FullName. For
				// example, 'Form-contact' becomes 'Form-contact-1' on a clash.
				moduleKey = "Form-" + page.FullName;

				var ctr = 1;
				while (page.DynamicItems.Any(it => it.TypeName == item.TypeName && it.UUID != item.UUID && it.Parameters.GetValue<string>(parName) == moduleKey))
				{
					moduleKey = $"Form-{page.FullName}-{ctr}";
					ctr++;
				}

				SetParameterIfNull(parName, moduleKey);

				var config = new FormPostedConfig()
				{
					SiteName = page.SiteName,
					RepositoryName = site.Repository,
					ModuleKey = moduleKey
				}.AsActual() ?? new FormPostedConfig()
				{
					SiteName = page.SiteName,
					RepositoryName = site.Repository,
					ModuleKey = moduleKey
				};

				// Only a config not yet stored gets a folder and is saved, so an existing form
				// keeps its folder.
				if (config.IsDummy)
				{
					config.FolderName = "Form~" + page.FullName;
					config.Save();
				}

			}
		}
	}
}
