using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.EventBus;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.WebModules.Components;

/// <summary>
/// Seznam článků: obrázek, titulek s odkazem na detail, datum a perex, se stránkováním podle
/// konfigurace. Data jsou omezena tagy položky stránky (FilterByTags) a filtrem roku a měsíce,
/// který pro stejný ModuleKey publikuje DevArticlesFilter.
/// </summary>
public class DevArticles : FrontComponentContentBase<ArticleConfig, Article>
{
    /// <summary>
    /// Tagy, které musí mít každý zobrazený článek (parametr položky stránky).
    /// </summary>
    [Parameter]
    public string[]? FilterByTags { get; set; }

    /// <summary>
    /// Model seznamu, sestavený z Data při každém vykreslení.
    /// </summary>
    public ArticleModel Model { get; set; }

    protected ArticleFilterEvent? currentFilter = null;

    [Inject]
    ArticleService articleService { get; set; } = default!;

    [Inject]
    Web.EventBus.IScopedEventBus eventBus { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Data is replaced both by a reload and by "load more", so the model follows it on every
        // render.
        if (Model == null || Model.Items != Data)
            Model = new ArticleModel() { Items = Data };

        __builder.AddContent(0, RenderContent<ArticleModel>(Model, renderComponent(), null));
    }

    /// <summary>
    /// The same key as DevArticlesFilter uses for this ModuleKey, so the list follows that filter.
    /// </summary>
    protected virtual string getFilterKey() => "Articles.Filter_" + ModuleKey;

    protected override async Task OnInitializedAsync()
    {
        EditTitle = "Článek";
        menuTitle = "Články";

        // The stored filter is read before the base loads the data, so the first list is already
        // filtered.
        eventBus.Subscribe(this);
        currentFilter = await articleService.GetFilterModel<ArticleFilterEvent>(getFilterKey());

        await base.OnInitializedAsync();
    }

    protected override async Task<PagedList<Article>> getData(Func<RepositoryDbContext, IQueryable<Article>, IQueryable<Article>>? filter = null, bool? filterVisibility = null, int? pageIndex = null)
    {
        // A new model joins the year and month of the filter with the tags of the page item; the
        // received filter itself is left unchanged.
        var filterModel = new ArticleFilterEvent()
        {
            Key = getFilterKey(),
            Year = currentFilter?.Year ?? 0,
            Month = currentFilter?.Month ?? 0,
            FilterByTags = FilterByTags?.Where(it => !string.IsNullOrWhiteSpace(it)).Select(it => it.Trim()).ToArray()
        };

        return await base.getData(
            await articleService.GetData<ArticleConfig, Article>(this, filter, filterModel),
            filterVisibility,
            pageIndex
        );
    }

    public async Task HandleAsync(ArticleFilterEvent message)
    {
        // Only the filter of this module is taken; an identical filter does not reload again.
        if (message.Key != getFilterKey()) return;

        var update = currentFilter == null || message.IsChanged(currentFilter);
        // A copy is kept: DevArticlesFilter adopts the published message as its own filter and
        // changes it in place when the month is picked.
        currentFilter = ReflectionHelper.Clone(message);

        if (update)
            await Reload();
    }

    protected override string getContentImage(Article content) => content.Image;
    protected override string getContentTitle(Article content) => content.Title;
    protected override string getContentAlt(Article content) => content.Alt;

    #region Renderovani

    protected virtual RenderFragment<ArticleModel> renderComponent()
    {
        var itemRenderer = customRender<Article, IDevComponentTemplateItem<Article>>((c, t) => t.TemplateItemRender(c), RenderItem);

        return (model) => (__builder2) =>
        {
            __builder2.OpenElement(1, "div");
            __builder2.AddAttribute(2, "class", "articles");

            if (model?.Items != null)
            {
                if (!model.Items.Any())
                {
                    __builder2.OpenElement(3, "div");
                    __builder2.AddAttribute(4, "class", "empty-list");
                    __builder2.AddContent(5, Label("Articles_empty", "Nebyl nalezen žádný článek."));
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.OpenElement(6, "div");
                    __builder2.AddAttribute(7, "class", "articles-items");
                    foreach (var item in model.Items)
                    {
                        __builder2.AddContent(8, itemRenderer(item));
                    }
                    __builder2.CloseElement();
                }

                __builder2.AddContent(9, Paging(model.Items, "pages-articles"));
            }

            __builder2.CloseElement();
        };
    }

    public virtual RenderFragment RenderItem(Article obj) => (__builder2) =>
    {
        __builder2.OpenElement(10, "div");
        __builder2.AddAttribute(11, "class", GetItemClass(obj, -1, "article-") + (Config.ImageLeft ? " image-left" : " image-right") + " edit-hover");
        __builder2.SetKey(obj.UUID);

        __builder2.AddContent(12, EditItemMenu(obj));

        if (Config.ImageLeft)
            __builder2.AddContent(13, Image(obj));

        __builder2.OpenElement(14, "div");
        __builder2.AddAttribute(15, "class", "article-txt");

        __builder2.OpenElement(16, "h2");
        __builder2.AddAttribute(17, "class", "title");
        if (Config.HasDetail)
        {
            __builder2.OpenElement(18, "a");
            __builder2.AddAttribute(19, "href", GetDetailUrl(obj, site));
            __builder2.AddContent(20, obj.Title);
            __builder2.CloseElement();
        }
        else
        {
            __builder2.AddContent(21, obj.Title);
        }
        __builder2.CloseElement();

        if (obj.Date != null)
        {
            __builder2.OpenElement(22, "div");
            __builder2.AddAttribute(23, "class", "date");
            __builder2.AddContent(24, obj.Date.Value.ToString("d. M. yyyy"));
            __builder2.CloseElement();
        }

        if (!string.IsNullOrEmpty(obj.Perex))
        {
            __builder2.OpenElement(25, "div");
            __builder2.AddAttribute(26, "class", "perex");
            __builder2.AddContent(27, (MarkupString)obj.Perex);
            __builder2.CloseElement();
        }

        __builder2.CloseElement();

        if (!Config.ImageLeft)
            __builder2.AddContent(28, Image(obj));

        __builder2.AddMarkupContent(29, "<div class=\"cl\"></div>");
        __builder2.CloseElement();
    };

    #endregion
}
