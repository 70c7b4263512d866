/*
 * Sets up an article list item on a dynamic page. When the item has no ModuleKey, Init picks a key
 * that no other item of its type on the page uses and loads or creates the matching ArticleConfig.
 * If no 'article-detail' child page is stored yet, Init builds one holding an ArticleDetail item
 * with the same key and a Gallery item, initialised through the injected GalleryPageItemService.
 * That gallery's config is then linked to the article config through ParentConfig.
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
	public class ArticlesItemService : PageItemServiceBase<DevArticles>
	{
		public const string ServiceKey = "Articles";

		public override string _DependencyKey => ServiceKey;
		private GalleryPageItemService galleryPageItemService;
		public ArticlesItemService(GalleryPageItemService galleryPageItemService)
		{
			AddDefaultParameter("ModuleKey", "ModuleKey", EditFieldType.SingleLineText, "");
			AddDefaultParameter("FilterByTags", "Seznma tagů podle kterých jsou články filtované", EditFieldType.SingleLineText, new string[0]);
			this.galleryPageItemService = galleryPageItemService;
		}


		public static void Register(IServiceCollection services)
		{
			services.AddTransient<ArticlesItemService>();
			services.AddTransient<IPageItemKeyService, ArticlesItemService>();
			// The predicate hides this page type on any page whose RouteUrl contains '#{UserKey}'.
			// That includes the detail child page Init creates, so an article list cannot be added
			// to a detail page.
			DynamicPageItemEditable.AddPageType(ServiceKey, "Články", true, (ctx) => { return !(ctx.GetTarget<DynamicPageItem>().Page?.RouteUrl ?? "").Contains("#{UserKey}"); });
		}


		public override void Init(Page page, DynamicPageItem item)
		{
			base.Init(page, item);
			var parName = "ModuleKey";
			var moduleKey = item.Parameters.GetValue<string>(parName);


			// All setup runs only for an item without a key, and an item that already has one is
			// left untouched.
			if (string.IsNullOrEmpty(moduleKey))
			{
				var site = new Site(page.SiteName).AsActual();
				moduleKey = "Articles-" + page.FullName.FormatAsClassname();

				var ctr = 1;
				// Example: page 'News' gives 'Articles-News'. If another Articles item on the page
				// already uses it, the loop tries 'Articles-News-1', then 'Articles-News-2', until
				// no other item matches.
				while (page.DynamicItems.Any(it => it.TypeName == item.TypeName && it.UUID != item.UUID && it.Parameters.GetValue<string>(parName) == moduleKey))
				{
					moduleKey = $"Articles-{page.FullName.FormatAsClassname()}-{ctr}";
					ctr++;
				}

				SetParameterIfNull(parName, moduleKey);

				var config = new ArticleConfig()
				{
					SiteName = page.SiteName,
					RepositoryName = site.Repository,
					ModuleKey = moduleKey
				}.AsActual() ?? new ArticleConfig()
				{
					SiteName = page.SiteName,
					RepositoryName = site.Repository,
					ModuleKey = moduleKey
				};
				if (config.IsDummy)
				{
					config.FolderName = "Articles~" + page.FullName.FormatAsClassname();
					// Detail links are the list page URL plus '/{UserKey}', which matches the
					// '#{UserKey}' route given to the child page below.
					config.DetailUrlFormat = PageHelper.GetPageUrl(page) + "/{UserKey}";
					config.Save();
				}

				var childPage = new Page(site, "article-detail", page).AsActual() ?? new Page(site, "article-detail", page);
				if (childPage.FullName == null)
					childPage.FullName = $"{page.FullName}{page.PathDelimiter}{childPage.Name}";

				if (childPage.IsDummy)
				{
					childPage.PageType = PageType.PageItem;
					childPage.PageUrlType = PageUrlType.Nested;
					childPage.RouteUrl = "#{UserKey}";
					childPage.Layout = page.Layout;

					childPage.DynamicItems.Add(new DynamicPageItem()
					{
						TypeName = "ArticleDetail",
						Parameters = new()
						{
							[parName] = moduleKey
						}
					});

					var galleryItem = new DynamicPageItem()
					{
						TypeName = "Gallery",
						Parameters = new()
					};
					// The gallery item is added before Init so that the gallery's key check scans
					// the child page's items, and its ModuleKey is read right after Init has set
					// it.
					childPage.DynamicItems.Add(galleryItem);
					this.galleryPageItemService.Init(childPage, galleryItem);
					var galleryConfig = new GalleryConfig()
					{
						SiteName = config.SiteName,
						ModuleKey = galleryItem.Parameters.GetValue<string>(parName, ""),
					}.AsActual();
					galleryConfig.ParentConfig = config.UUID;
					galleryConfig.Save();

					// The child page is saved last, after both items and the gallery config exist.
					childPage.Save();
				}
			}
		}
	}
}
