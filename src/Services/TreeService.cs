/*
 * Tree category helper: it lists tree nodes with their full ancestor path, and it adds or removes
 * content from multi-category links through the repository context.
 */
using Elvavex.Helpers;
using Elvavex.WebModules.Helpers;
using Elvavex.WebModules.Models;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.WebModules.Services;
public class TreeService
{
	public virtual Dictionary<Tree, string> GetMultiCategories(Configs.TreeConfig config, Contents.ContentBase? content = null, string categoryKey = "multicategory", string separator = " / ")
	{
		using (var context = Contents.RepositoryDbContext.Create(config.RepositoryName ?? "base"))
		{
			// With content given, the query is limited to the trees linked to it under
			// categoryKey; otherwise every tree in the repository is used.
			var query = content is not null
				? context.GetCategories<Contents.ContentBase, Tree>(content, categoryKey)
				: context.Set<Tree>().AsQueryable();

			if (!string.IsNullOrEmpty(config.FolderName)) query = query.Where(it => it.FolderName == config.FolderName);
			if (config.Orders?.Any() == true)
				query = query.SortQuery(config.Orders);
			// Each node's path is built after the query, so each ancestor lookup runs as its own
			// load.
			return query.ToDictionary(it => it, it => GetTreePath(it, separator));
		}
	}

	public virtual string GetTreePath(Tree? tree, string separator = " / ")
	{
		// A parent that cannot be loaded gives an empty part, so the node's own title is returned;
		// for example, "Men / Shoes" when both load, or "Shoes" alone.
		if (tree is null) return string.Empty;
		if (!string.IsNullOrEmpty(tree.ParentTreeUUID))
		{
			var pathPart = GetTreePath(tree.ParentTree, separator);
			if (!string.IsNullOrEmpty(pathPart)) return pathPart + separator + tree.Title;
		}
		return tree.Title!;
	}


	/// <summary>
	/// All links are added first and saved with one SaveChanges in the content's repository, or
	/// "base" if it has none.
	/// </summary>
	public void AddMulticategory(Contents.ContentBase content, string categoryKey, params Tree[] category)
	{
		using (var context = Contents.RepositoryDbContext.Create(content.Repository ?? "base"))
		{
			foreach (var c in category)
			{
				context.AddToCategory<Contents.ContentBase, Tree>(content, c, categoryKey);
			}

			context.SaveChanges();
		}
	}
	/// <summary>
	/// Removals are also saved together after the loop.
	/// </summary>
	public void RemoveMulticategory(Contents.ContentBase content, string categoryKey, params Tree[] category)
	{
		using (var context = Contents.RepositoryDbContext.Create(content.Repository ?? "base"))
		{
			foreach (var c in category)
			{
				context.RemoveFromCategory<Contents.ContentBase, Tree>(content, c, categoryKey);
			}
			context.SaveChanges();
		}
	}
}
