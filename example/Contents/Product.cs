using System.ComponentModel.DataAnnotations.Schema;
using Elvavex.Contents;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Example.Contents;

/// <summary>
/// The site's own content type: a product with its parameter values (ParametersEditor) and its
/// categories (MultiCategoryEditor), edited with <see cref="ProductEditable"/>.
/// </summary>
[Schema("Product", 1)]
public class Product : ContentBase
{
    private List<ParameterValue> parameters;

    public Product() : base(nameof(Product))
    {
        Repository = "base";
    }

    public string Title { get; set; }

    /// <summary>The product's parameter values, stored as ParameterValue contents under it; read on first use.</summary>
    [NotMapped]
    public List<ParameterValue> Parameters
    {
        get
        {
            if (parameters == null)
            {
                using var db = RepositoryDbContext.Create(Repository);
                parameters = db.Set<ParameterValue>().Where(it => it.ParentUUID == UUID).ToList();
            }
            return parameters;
        }
        set => parameters = value;
    }

    /// <summary>The field of the categories: MultiCategoryEditor stores them as the product's category links.</summary>
    [NotMapped]
    public string Categories { get; set; }
}
