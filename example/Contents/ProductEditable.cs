using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.WebModules.Components.Editors;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables.Options;

namespace Elvavex.WebModules.Example.Contents;

/// <summary>
/// The product's dialog: its title, its parameter values, and its categories from the site's
/// category tree "categories".
/// </summary>
public class ProductEditable : ContentEditable<Product>
{
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        var categories = new TreeConfig { SiteName = context.SiteName, ModuleKey = "categories" }.AsActual();
        yield return this.ContentField(it => it.Title).WithTitle("Název");
        yield return this.ContentField(it => it.Parameters).WithTitle("Parametry").WithCustomEditor<ParametersEditor>();
        yield return this.ContentField(it => it.Categories).WithTitle("Kategorie")
            .WithCustomEditor<MultiCategoryEditor>(new ControlParam<MultiCategoryOptions>(new(categories, null)));
    }
}
