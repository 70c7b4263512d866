/*
 * Page item service for the "ArticlesFilter" key that renders DevArticlesFilter. It offers one
 * default parameter, ModuleKey, edited as a select list with an empty default.
 */
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Helpers;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.WebModules.Services.PageItemServices;
public class ArticleFilterItemService : PageItemServiceBase<DevArticlesFilter>
{
	public const string ServiceKey = "ArticlesFilter";
	public override string _DependencyKey => ArticleFilterItemService.ServiceKey;
	public ArticleFilterItemService()
		: base()
	{
		AddDefaultParameter("ModuleKey", "ModuleKey", EditFieldType.ListForSelect, "");
	}

	/// <summary>
	/// It is registered both as itself and as an IPageItemKeyService, so it can be resolved
	/// directly or found among all key services.
	/// </summary>
	public static void Register(IServiceCollection services)
	{
		services.AddTransient<ArticleFilterItemService>();
		services.AddTransient<IPageItemKeyService, ArticleFilterItemService>();
	}
}
