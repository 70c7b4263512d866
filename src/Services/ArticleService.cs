/*
 * Builds article query filters for front components and stores per-key filter models for the
 * request, optionally also in cookies. GetData chains query delegates whose order is fixed: the
 * date window (for non-admin views), then the caller filter, then year/month, then tags.
 * GetFilterModel prefers the request store; on a miss it falls back to the cookie and caches any
 * hit in the request store.
 */
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.EventBus;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Services;

public class ArticleService
{
    private IStateManager stateManager;
    private FrontRequestInfoService frontRequestInfoService;

    public ArticleService(IStateManager stateManager, FrontRequestInfoService frontRequestInfoService)
    {
        this.stateManager = stateManager;
        this.frontRequestInfoService = frontRequestInfoService;
    }

    public virtual Task<Func<RepositoryDbContext, IQueryable<Article>, IQueryable<Article>>> GetData<TConfig, TContent>(FrontComponentContentBase<TConfig, TContent> component, Func<RepositoryDbContext, IQueryable<Article>, IQueryable<Article>>? filter = null, ArticleFilterEvent? filterModel = null)
        where TConfig: class, IModuleConfig, IModuleContentConfig, new()
        where TContent: ContentBase, new()
    {
        var dataFilter = filter;
        // For admins the caller filter is returned unchanged, even when it is null. Otherwise the
        // caller filter is wrapped so the expose/hide window applies first.
        if (!component.isAdmin)
        {
            dataFilter = (r, q) =>
            {
                // The time is read each time the delegate runs, not when GetData is called. A null
                // ExposeDate or HideDate leaves that side of the window open.
                var now = DateTime.Now;
                q = q.Where(it => (it.ExposeDate == null || it.ExposeDate < now) && (it.HideDate == null || it.HideDate > now));
                if (filter != null) q = filter(r, q);
                return q;
            };
        }

        if (filterModel != null)
        {
            if (filterModel.Year > 0)
            {
                // Each stage captures the delegate built so far and calls it first, so the
                // conditions accumulate instead of replacing each other.
                var previousCondition = dataFilter;
                dataFilter = (r, q) =>
                {
                    if (previousCondition != null) q = previousCondition(r, q);
                    // With Month 0 the whole Year matches. A positive Month narrows the match to
                    // that month of the Year.
                    if (filterModel.Month > 0)
                        q = q.Where(it => it.Date!.Value.Year == filterModel.Year && it.Date!.Value.Month == filterModel.Month);
                    else
                        q = q.Where(it => it.Date!.Value.Year == filterModel.Year);
                    return q;
                };
            }
            if (filterModel.FilterByTags?.Any() ?? false)
            {
                var previousCondition = dataFilter;
                dataFilter = (r, q) =>
                {
                    if (previousCondition != null) q = previousCondition(r, q);
                    Expression<Func<Article, bool>> cond = null;
                    foreach (var tag in filterModel.FilterByTags)
                    {
                        // The tag is wrapped in the separator and % wildcards, so it matches a
                        // whole separated entry, not part of a longer tag. The conditions are
                        // ANDed, so an article must carry every requested tag.
                        var filterTag = EfCoreHelper.EFLikeExpression<Article>(it => it.Tags, $"%{LookupOptions.MultiCheckSeparator}{tag}{LookupOptions.MultiCheckSeparator}%", StringComparison.InvariantCultureIgnoreCase);
                        cond = cond == null ? filterTag: cond.AddBooleanExpression(filterTag, ExpressionBooleanOperation.And);
                    }
                    q = q.Where(cond);
                    return q;
                };
            }
        }

        return Task.FromResult(dataFilter);
    }

    public virtual async Task SetFilterModel<T>(T model, string key, bool useCookies = true) where T: class, IKeyModel
    {
        model.Key = key;
        if (useCookies)
            await stateManager.SetCookieAsync<T>(key, model);
        frontRequestInfoService.SetValue<T>(key, model);
    }

    public virtual async Task<T?> GetFilterModel<T>(string key, bool useCookies = true) where T : class, IKeyModel
    {
        try
        {
            var model = frontRequestInfoService.GetValue<T>(key);
            if (model == null && useCookies)
            {
                model = await stateManager.GetCookieAsync<T>(key);
                if (model != null)
                    frontRequestInfoService.SetValue<T>(key, model);
            }
            if (model != null) model.Key = key;

            return ReflectionHelper.Clone<T, T>(model);
        }
        catch (JsonException)
        {
            // A cookie that fails to deserialize is deleted. Other exceptions are only logged. In
            // both cases the method returns null.
            await stateManager.DeleteCookieAsync(key);
        }
        catch (Exception ex)
        {
            LogHelper.LogException<ArticleService>(ex);
        }
        return null;
    }

    public virtual (ArticleTagging taggingType, IEnumerable<string> tags) GetEditTags(EditableContext context, ArticleConfig config)
    {
        // The context argument is not used; both values come straight from the config.
        return (config.TaggingType, config.PredefinedTags);
    }

}
