/*
 * Menu item content type in the "base" repository with title, page, target and URL, plus a lazily
 * loaded parent menu.
 */
using Elvavex.Contents;
using Elvavex.WebModules.Models;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elvavex.WebModules.Models;
[Schema("Menu", 1)]
public class Menu : ContentBase
{
	private Menu? _parent;
	[NotMapped]
	public Menu? ParentMenu
	{
		get
		{
			// The parent is loaded from this item's repository and cached; a null result leaves
			// the cache empty, so the next read queries again.
			if (_parent is null && !string.IsNullOrEmpty(ParentUUID))
				_parent = new Menu() { Repository = Repository, UUID = ParentUUID }.AsActual();
			return _parent;
		}
	}

	public Menu() : base(nameof(Menu))
	{
		Repository = "base";
	}
	public override int Priority => 2;

	public virtual string? Title { get; set; }
	public virtual string? Page { get; set; }
	public virtual string? Target { get; set; }
	public virtual string? Url { get; set; }
}
