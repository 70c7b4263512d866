/*
 * Page-item service under the key "ArticleDetail", registered as transient both as itself and as
 * IPageItemKeyService. Its constructor declares a text ModuleKey parameter with an empty default.
 * Init runs the base initialization and then rejects any item whose ModuleKey was never filled in.
 */
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Elvavex.WebModules.Services;

public class ArticleDetailItemService: PageItemServiceBase<DevArticleDetail>
{
    public const string ServiceKey = "ArticleDetail";

    public override string _DependencyKey => ServiceKey;

    public ArticleDetailItemService()
    {
        AddDefaultParameter("ModuleKey", "ModuleKey", EditFieldType.Text, "");
    }

    public static void Register(IServiceCollection services)
    {
        services.AddTransient<ArticleDetailItemService>();
        services.AddTransient<IPageItemKeyService, ArticleDetailItemService>();
    }

    public override void Init(Page page, DynamicPageItem item)
    {
        base.Init(page, item);
        var moduleKey = item.Parameters.GetValue<string>("ModuleKey");
        // Null and empty both throw, so each item must override the empty default from the
        // constructor.
        if (string.IsNullOrEmpty(moduleKey))
            throw new Exception("ModuleKey for Article detail is not set.");

    }
}
