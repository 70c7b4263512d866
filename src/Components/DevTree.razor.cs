/*
 * Renders a nested list of Tree items, starting with the items that have no parent and going down
 * to MaxLevel. Each parent's children are loaded with getData and cached in a dictionary keyed by
 * the parent's UUID. The same keys are used to persist these lists during prerender, so the
 * interactive pass can take them instead of querying again. OnInitializedAsync takes the current
 * item from the URL and marks it and all its ancestors as expanded. Outside the Full tree type,
 * only expanded items load children. reloadData clears the cache so the lists are read again.
 */
using System;
using Elvavex.Contents;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Elvavex.WebModules.Components;
public class DevTree : FrontComponentContentBase<TreeConfig,Tree>, IDevComponentContent<TreeModel>
{
	#region properties
	[Parameter]
	public virtual TreeModel Model { get; set; }
	/// <summary>
	/// Set in RenderComponent to either a custom item template or RenderItem; it is used only for
	/// the root items.
	/// </summary>
	protected RenderFragment<Tree> itemRenderer = null;
	[Parameter]
	public virtual int MaxLevel { get; set; } = 10;
	/// <summary>
	/// The key is "tree_subitems_" plus the parent UUID; the list of root items uses an empty
	/// suffix.
	/// </summary>
	protected Dictionary<string,List<Tree>> subitemsCache = new();
	#endregion
		#region rendering

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.AddContent(0,this.RenderContent(Model,RenderComponent,null));
	}
	public virtual RenderFragment RenderComponent(TreeModel model) 
	{
		itemRenderer = this.customRender<Tree,IDevComponentTemplateItem<Tree>>((c,t)=>t.TemplateItemRender(c),RenderItem);
		var rootItems = GetSubItems(null);
		return __builder2 =>
		{
			__builder2.OpenElement(1, "div");
			if (rootItems.Any())
			{
				__builder2.OpenElement(2, "ul");
				__builder2.AddAttribute(3, "class", "tree");
				foreach (var item in rootItems)
				{
					// Level has to be set before rendering, because RenderItem uses it for the
					// depth cutoff.
					item.Level = 0;
					__builder2.AddContent(4, itemRenderer(item));
				}
				__builder2.CloseElement();
			}
			else
			{
				__builder2.AddMarkupContent(5, "<div class=\"no-items\">Nebyla nalezena žádná kategorie.</div>");
			}
			__builder2.CloseElement();
		};
	}

	public virtual IEnumerable<Tree> GetSubItems(Tree item)
	{
		// Outside Full mode, collapsed items yield no children, so only the expanded path is
		// queried.
		if (item != null && Config.TreeType != TreeType.Full && !Model.IsExpanded(item))
			return new Tree[] {};
		var parentUUID = item?.UUID;
		var key = $"tree_subitems_{parentUUID}";
		lock (subitemsCache)
		{
			if (subitemsCache.ContainsKey(key))
			{
				return subitemsCache[key];
			}
		}
		if (PrerenderState.TryTakeFromJson(key, out List<Tree> items))
		{
			return items;
		}
		else
		{
			// A non-null item with an empty UUID is queried as a root, not by its UUID.
			var task = !string.IsNullOrEmpty(parentUUID)
				? getData((ctx, q) => q.Where(it => it.ParentTreeUUID == item.UUID))
				: getData((ctx,q)=>q.Where(it=>string.IsNullOrEmpty(it.ParentTreeUUID)));
			// Blocks until the query finishes, because render fragments are built synchronously.
			items = task.Result.ToList();
			lock (subitemsCache)
			{
				subitemsCache.SetValue(key,items);
			}
			return items;
		}
	}

	protected override Task reloadData(bool invokeStateChanged = true)
	{
		// After an add, edit or delete the child lists are read again.
		lock (subitemsCache)
			subitemsCache.Clear();
		return base.reloadData(invokeStateChanged);
	}

	protected override async Task persistDataInPrerender()
	{
		// Each cached list is persisted under its own key; a list that fails to serialize is
		// skipped and the rest are still stored.
		lock (subitemsCache)
		{
			foreach (var kv in subitemsCache)
			{
				try
				{
					PrerenderState.PersistAsJson(kv.Key, kv.Value);
				}
				catch
				{
				}
			}
		}
	}

	public virtual RenderFragment RenderItem(Tree item) 
	{
		IEnumerable<Tree> data = null;
		// With MaxLevel 10, an item at level 9 loads children at level 10 (10 <= 10), and those
		// load none (11 > 10), so levels 0 to 10 appear.
		data = item.Level+1 <= MaxLevel ? GetSubItems(item) : new Tree[] {};
		return __builder2 =>
		{
			__builder2.OpenElement(6, "li");
			__builder2.AddAttribute(7, "class", $"{GetItemClass(item,0,"tree-")} {(Model.IsExpanded(item) ? "expanded" : "")} {(Model.IsCurrent(item) ? "current" : "")} edit-hover");
			// Keying by UUID lets the diff keep each li matched to its item when the lists change.
			__builder2.SetKey(item.UUID);
			__builder2.AddContent(8, EditItemMenu(item, null));
			__builder2.AddMarkupContent(9, "\r\n");
			__builder2.OpenElement(10, "a");
			__builder2.AddAttribute(11, "href", GetDetailUrl(item,site));
			__builder2.OpenElement(12, "span");
			__builder2.AddContent(13, item.Title);
			__builder2.CloseElement();
			__builder2.CloseElement();
			if (data.Any())
			{
				__builder2.OpenElement(14, "ul");
				__builder2.AddAttribute(15, "class", "subtree");
				foreach (var child in data)
				{
					child.Level = item.Level +1;
					// Children are rendered with RenderItem directly, so a custom template applies
					// only to the root items.
					__builder2.AddContent(16, RenderItem(child));
				}
				__builder2.CloseElement();
			}
			__builder2.CloseElement();
		};
	}
	#endregion

	#region overridings
	protected override string ContentUserKey { get=>"TreeUserKey"; }

	protected override async Task OnInitializedAsync()
	{
		using (withoutRender())
		{
			await base.OnInitializedAsync();
			EditTitle = "Položka stromu";
			menuTitle = "Strom";
			AllowList = true;
			// A dummy config gets a folder name derived from ModuleKey.
			if (Config.IsDummy)
			{
				Config.FolderName = $"Trees~{ModuleKey}"; 
			}
			var current = getFromUrlUserKey();
			Model = new TreeModel {Current = current};
			var exp = new List<Tree>();
			// Walks up through ParentTree. For C under B under A, ExpandedItems becomes [C, B, A],
			// so the whole path to the current item is open.
			while (current != null)
			{
				exp.Add(current);
				current = current.ParentTree;
			}
			Model.ExpandedItems = exp;
			await Config.AddNavigation(navigationService,site, Model.Current);
		}
		await InvokeAsync(StateHasChanged);
	}

	protected override async Task<Tree> initNewItem(Tree dummy, Func<Tree, Tree> init = null)
	{
		dummy = await base.initNewItem(dummy, init);
		// New items are created under the current item, or at root level when there is no current
		// item.
		if (Model.Current != null)
			dummy.ParentTreeUUID = Model.Current.UUID;
		return dummy;
	}

	protected override string getContentImage(Tree content)
	{
		return content.Image;
	}

	protected override string getContentTitle(Tree content)
	{
		return content.Title;
	}
	#endregion
}
