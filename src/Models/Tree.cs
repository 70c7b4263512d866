/*
 * Tree node content type in the "base" repository. ParentTree lazily loads the parent by
 * ParentTreeUUID. GetFullTreeTitle walks up through the parents to build a joined title, and
 * GetAllSlaves runs a recursive SQL query for every descendant of this node.
 */
using Elvavex.Contents;
using Elvavex.WebModules.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace Elvavex.WebModules.Models;
[Schema("Tree", 1), UserKey(nameof(Tree.Title))]
public class Tree : ContentBase
{
	[NotMapped]
	public int Level { get; set; } = 0;

	private Tree? _parent;
	[NotMapped]
	public Tree? ParentTree
	{
		get
		{
			// The parent is loaded from the same repository and cached; a null result is retried
			// on the next read.
			if (_parent is null && !string.IsNullOrEmpty(ParentTreeUUID))
				_parent = new Tree() { Repository = Repository, UUID = ParentTreeUUID }.AsActual();
			return _parent;
		}
	}


	/// <summary>
	/// Recurses up to the root. With Title "Shoes", parent "Men" and separator "&gt;", reversed
	/// gives "Shoes &gt; Men" and not reversed gives "Men &gt; Shoes".
	/// </summary>
	public string GetFullTreeTitle(string separator, bool reversed = true)
	{
		var ptree = this.ParentTree;
		if (ptree != null)
		{
			var p = ptree.GetFullTreeTitle(separator, reversed);
			return reversed
				? $"{Title} {separator} {p}"
				: $"{p} {separator} {Title}";
		}

		return Title!;
	}

	public IEnumerable<Tree> GetAllSlaves(bool withoutMe = true)
	{
		// {0} is the SQL parameter that FromSqlRaw fills with this node's UUID.
		string withoutMeString = withoutMe ? "AND cst.UUID <> {0}" : "";

		using (var dbContext = RepositoryDbContext.Create(Repository ?? "base"))
		{
			// The CTE pairs every node with itself and then with each descendant. The outer query
			// keeps the rows rooted at this UUID and, if withoutMe is set, drops the node itself.
			var query = $@"
WITH CategorySubTree AS (
    SELECT cc.UUID as SubTreeRootUUID,
            cc.UUID
            FROM [{Repository}.Tree] cc
UNION ALL
    SELECT cst.SubTreeRootUUID, cc.UUID
        FROM [{Repository}.Tree] cc
        INNER JOIN CategorySubTree cst ON cst.UUID = cc.ParentTreeUUID
)
	SELECT t.*
	FROM CategorySubTree cst, [{Repository}.Tree] t
	WHERE cst.UUID=t.UUID AND cst.SubTreeRootUUID = {{0}} {withoutMeString} ";
			// The results are materialised with ToList while the context is still open and are not
			// tracked. A null UUID is sent as an empty string.
			return dbContext.Set<Tree>().FromSqlRaw(query, UUID ?? string.Empty).AsNoTracking().ToList();
		}
	}

	public override IEnumerable<Expression<Func<ContentBase, string>>> GetFileProperties()
	{
		yield return content => ((Tree)content).Image!;
	}
	public Tree() : base(nameof(Tree))
	{
		Repository = "base";
	}
	public override int Priority => 2;

	public virtual string? Title { get; set; }
	public virtual string? Text { get; set; }
	public virtual string? Image { get; set; }
	public virtual string? ParentTreeUUID { get; set; }
}
