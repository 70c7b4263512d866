using Elvavex.Web.Components;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

// A custom content template of the site: a module whose config names "Cards" as its content view
// renders its articles as cards (ComponentContentService finds it by the namespace's last part).
namespace Elvavex.WebModules.Example.Templates.Cards;

public class ArticleCards : ComponentBase, IDevComponentContent<ArticleModel>, IModuleContent
{
    [Parameter] public ArticleModel Model { get; set; }
    [Parameter] public string ModuleKey { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "article-cards " + ModuleKey);
        foreach (var article in Model?.Items ?? Enumerable.Empty<Article>())
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card");
            builder.OpenElement(4, "h3");
            builder.AddContent(5, article.Title);
            builder.CloseElement();
            builder.OpenElement(6, "p");
            builder.AddContent(7, article.Perex);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
