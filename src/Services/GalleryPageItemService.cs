/*
 * Gives a gallery item on a dynamic page its ModuleKey and a GalleryConfig. When the item has no
 * key, Init builds one from the formatted page FullName and appends a counter until no other
 * gallery item on the page uses it. It then stores the key on the item and creates the config with
 * a 'Galleries~' folder if none is stored. ArticlesItemService also calls this Init when it builds
 * an article detail page.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Configs;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.Web.Services.Editable;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.WebModules.Services
{
	public class GalleryPageItemService : PageItemServiceBase<DevGallery>
	{
		public const string ServiceKey = "Gallery";

		public override string _DependencyKey => ServiceKey;

		public GalleryPageItemService()
		{
			AddDefaultParameter("ModuleKey", "ModuleKey", EditFieldType.SingleLineText, "");
		}


		public static void Register(IServiceCollection services)
		{
			services.AddTransient<GalleryPageItemService>();
			services.AddTransient<IPageItemKeyService, GalleryPageItemService>();
			DynamicPageItemEditable.AddPageType(ServiceKey, "Galerie", true, null);
		}

		public override void Init(Page page, DynamicPageItem item)
		{
			base.Init(page, item);
			var parName = "ModuleKey";
			var moduleKey = item.Parameters.GetValue<string>(parName);


			if (string.IsNullOrEmpty(moduleKey))
			{
				var site = new Site(page.SiteName).AsActual();
				moduleKey = "Gallery-" + page.FullName.FormatAsClassname();

				var ctr = 1;
				// The counter suffix replaces the previous one rather than stacking:
				// 'Gallery-Home', then 'Gallery-Home-1', then 'Gallery-Home-2'.
				while (page.DynamicItems.Any(it => it.TypeName == item.TypeName && it.UUID != item.UUID && it.Parameters.GetValue<string>(parName) == moduleKey))
				{
					moduleKey = $"Gallery-{page.FullName.FormatAsClassname()}-{ctr}";
					ctr++;
				}

				SetParameterIfNull(parName, moduleKey);

				var config = new GalleryConfig()
				{
					SiteName = page.SiteName,
					RepositoryName = site.Repository,
					ModuleKey = moduleKey
				}.AsActual() ?? new GalleryConfig()
				{
					SiteName = page.SiteName,
					RepositoryName = site.Repository,
					ModuleKey = moduleKey
				};

				// The folder is set only for a new config, so a stored one returned by AsActual
				// keeps its folder.
				if (config.IsDummy)
				{
					config.FolderName = "Galleries~" + page.FullName.FormatAsClassname();
					config.Save();
				}
			}
		}
	}
}
