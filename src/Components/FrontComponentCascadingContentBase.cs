/*
 * Loads content items as a tree and caches each item's children in memory, keyed by component
 * type, module key and parent UUID. preloadData recurses down to MaxLevel through
 * getSubItemsAsync, which tries the cache, then prerender state, then a query.
 * persistDataInPrerender saves every cached list to prerender state, so a later render can take
 * the lists back instead of querying again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;

namespace Elvavex.WebModules.Components;

public class FrontComponentCascadingContentBase<TConfig, TContent> : FrontComponentContentBase<TConfig, TContent>
	where TConfig : class, IModuleConfig, IModuleContentConfig, new()
	where TContent : ContentBase, new()
{
	// Per‑item cached subitems
	protected Dictionary<string, List<TContent>> subitemsCache = new Dictionary<string, List<TContent>>();

	[Parameter]
	public virtual int MaxLevel { get; set; } = 10;

	public virtual IEnumerable<TContent> GetSubItems(TContent item)
	{
		// GetSubItems never queries; it returns an empty sequence until getSubItemsAsync has
		// filled this key.
		string key = getCascadingKey(item);

		lock (subitemsCache)
		{
			if (subitemsCache.ContainsKey(key))
				return subitemsCache[key];
		}

		return Array.Empty<TContent>();
	}

	protected virtual async Task preloadData(TContent content, int level)
	{
		// With MaxLevel 10 and a start level of 0, items on levels 0 through 9 get their children
		// loaded.
		if (level < MaxLevel)
		{
			// prefill subitems for this item (into dictionary, not main Items list)
			var subitems = await getSubItemsAsync(content);

			foreach (var subItem in subitems)
			{
				await preloadData(subItem, level + 1);
			}
		}
	}

	protected virtual IQueryable<TContent> getSubItemsQuery(RepositoryDbContext ctx, IQueryable<TContent> query, TContent item)
	{
		// A null item, or one with an empty UUID, selects root items that have no ParentUUID.
		if (!string.IsNullOrEmpty(item?.UUID))
		{
			query = query.Where(it => it.ParentUUID == item.UUID);
		}
		else
		{
			query = query.Where(it => string.IsNullOrEmpty(it.ParentUUID));
		}

		return query;
	}

	public virtual async Task<IEnumerable<TContent>> getSubItemsAsync(TContent item)
	{
		string key = getCascadingKey(item);

		// Check memory cache first
		lock (subitemsCache)
		{
			if (subitemsCache.ContainsKey(key))
				return subitemsCache[key];
		}

		// Check prerender state
		if (PrerenderState.TryTakeFromJson<List<TContent>>(key, out var t))
		{
			lock (subitemsCache)
			{
				subitemsCache.SetValue(key, t);
			}
			return t;
		}

		var list = (await getData((ctx, query) => getSubItemsQuery(ctx, query, item))).ToList();

		lock (subitemsCache)
		{
			subitemsCache.SetValue(key, list);
		}

		return list;
	}

	protected virtual string getCascadingKey(TContent item)
	{
		// A null item gives the same key as an item with an empty UUID, which matches the root
		// query.
		return $"{GetType().Name}_{Config?.ModuleKey}_subitems_{item?.UUID}";
	}

	protected override Task persistDataInPrerender()
	{
		// Save subitems cache
		lock (subitemsCache)
		{
			foreach (var kvp in subitemsCache)
			{
				try
				{
					// A failure on one entry is swallowed, so the remaining entries are still
					// saved.
					PrerenderState.PersistAsJson(kvp.Key, kvp.Value);
				}
				catch
				{
					// ignored
				}
			}
		}

		return Task.CompletedTask;
	}
}
