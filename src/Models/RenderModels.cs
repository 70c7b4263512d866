/*
 * Render models that pass a current item and a paged item list of one content type to components;
 * TreeModel also tracks which tree nodes are expanded.
 */
using Elvavex.Contents;
using Elvavex.Web.Models;

namespace Elvavex.WebModules.Models;
public class ArticleModel : RenderModelBase<Article>
{
}

public class BannerModel : RenderModelBase<Banner>
{
}

public class GalleryModel : RenderModelBase<GalleryImage>
{
}

public class MenuModel : RenderModelBase<Menu>
{
}

public abstract class RenderModelBase<T> : IComponentModel where T : ContentBase
{
	public T? Current { get; set; }
	/// <summary>
	/// Items are matched by UUID rather than by reference, so a separately loaded copy of the
	/// current item still counts as current.
	/// </summary>
	public bool IsCurrent(T? item) => item is not null && Current is not null && item.UUID == Current.UUID;
	public PagedList<T> Items { get; set; }
	/// <summary>
	/// Items must be set before this is read; Items.Any() is called without a null check.
	/// </summary>
	public virtual bool IsEmpty => Current is null && !Items.Any();
	public bool IsDetail { get; set; } = false;
}

public class TreeModel : RenderModelBase<Tree>
{
	public IEnumerable<Tree>? ExpandedItems { get; set; }
	/// <summary>
	/// A null ExpandedItems means nothing is expanded.
	/// </summary>
	public bool IsExpanded(Tree? item) => item is not null && (ExpandedItems?.Any(it => it.UUID == item.UUID) ?? false);
}
