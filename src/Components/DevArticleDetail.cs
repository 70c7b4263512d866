using Elvavex.Web.Components;
using Elvavex.Contents;
using Elvavex.Web.Models.Mvc;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.WebModules.Components;

/// <summary>
/// Detail článku, jehož UserKey je v adrese: obrázek, titulek, datum a text. Nastavuje SEO stránky,
/// drobečkovou navigaci a článek jako nadřazený obsah modulu, takže galerie detailu ukládá fotografie
/// pod něj. Neznámý článek vrací 404.
/// </summary>
public class DevArticleDetail : FrontComponentContentBase<ArticleConfig, Article>
{
    public ArticleModel Model { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddContent(0, RenderContent<ArticleModel>(Model, renderComponent(), null));
    }

    protected override async Task OnInitializedAsync()
    {
        using (withoutRender())
        {
            EditTitle = "Článek";
            menuTitle = "Detail článku";
            // The detail shows one article; new articles are added in the list.
            AllowAdd = false;

            await base.OnInitializedAsync();

            var article = Model.Current;
            if (article == null)
            {
                var userKey = frontRequestInfoService.GetRouteValue<string>("UserKey");
                contextService.NotFound404($"Článek '{userKey}' nebyl nalezen.");
            }
            else
            {
                await frontHtmlService.SetSeoForModel<Article>(article, site, Config, SeoSetType.PageByContent);
                await Config.AddNavigation(navigationService, site, article);

                // The gallery of the detail page has this config as its ParentConfig, so its photos
                // are filed under this article.
                moduleManager.SetParentContentUUID(Config.UUID, article.UUID);
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The detail needs no list: a reload (also after editing) reads the article of the URL again.
    /// Visitors do not get an article that is unpublished or outside its expose and hide dates.
    /// </summary>
    protected override async Task reloadData(bool invokeStateChanged = true)
    {
        var article = getFromUrlUserKey();
        if (article != null && !isAdmin)
        {
            var now = DateTime.Now;
            if (!article.Visible || (article.ExposeDate != null && article.ExposeDate >= now) || (article.HideDate != null && article.HideDate <= now))
                article = null;
        }

        Model = new ArticleModel()
        {
            Current = article,
            Items = PagedList<Article>.Empty,
            IsDetail = true
        };

        if (invokeStateChanged)
            await InvokeAsync(StateHasChanged);
    }

    protected override string getContentImage(Article content) => content.Image;
    protected override string getContentTitle(Article content) => content.Title;
    protected override string getContentAlt(Article content) => content.Alt;

    protected virtual RenderFragment<ArticleModel> renderComponent() => (model) => (__builder2) =>
    {
        var article = model?.Current;
        if (article == null)
        {
            __builder2.AddMarkupContent(1, "<div class=\"no-items\">Článek nebyl nalezen.</div>");
            return;
        }

        var hasImage = !string.IsNullOrEmpty(article.Image);
        __builder2.OpenElement(2, "div");
        __builder2.AddAttribute(3, "class", "article-detail edit-hover " + (Config.DetailImageLeft ? "image-left" : "image-right") + (hasImage ? "" : " image-empty"));
        __builder2.AddContent(4, EditItemMenu(article));

        if (hasImage && Config.DetailImageLeft)
            __builder2.AddContent(5, renderImage(article));

        __builder2.OpenElement(6, "div");
        __builder2.AddAttribute(7, "class", "article-detail-txt");
        __builder2.OpenElement(8, "h1");
        __builder2.AddAttribute(9, "class", "title");
        __builder2.AddContent(10, article.Title);
        __builder2.CloseElement();
        if (article.Date != null)
        {
            __builder2.OpenElement(11, "div");
            __builder2.AddAttribute(12, "class", "date");
            __builder2.AddContent(13, article.Date.Value.ToString("d. M. yyyy"));
            __builder2.CloseElement();
        }
        __builder2.OpenElement(14, "div");
        __builder2.AddAttribute(15, "class", "text");
        __builder2.AddContent(16, (MarkupString)(article.Text ?? ""));
        __builder2.CloseElement();
        __builder2.CloseElement();

        if (hasImage && !Config.DetailImageLeft)
            __builder2.AddContent(17, renderImage(article));

        __builder2.AddMarkupContent(18, "<div class=\"cl\"></div>");
        __builder2.CloseElement();
    };

    protected virtual RenderFragment renderImage(Article article) => (__builder2) =>
    {
        __builder2.OpenElement(19, "div");
        __builder2.AddAttribute(20, "class", "article-detail-img");
        __builder2.AddContent(21, Image(article, true));
        __builder2.CloseElement();
    };

    /// <summary>
    /// Lets a detail template supply its own rendering in place of the given fragment.
    /// </summary>
    protected override RenderFragment<TModel> getCustomContentRender<TModel>(RenderFragment<TModel> render)
    {
        return customRender<TModel, IDevComponentTemplateDetail<TModel>>((c, t) => t.TemplateDetailRender(c), render);
    }
}
