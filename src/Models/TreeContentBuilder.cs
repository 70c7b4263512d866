/*
 * Maps tree content to its own table, keyed by UUID. It registers a SQL script that creates a
 * recursive view listing every node under each ancestor, with a slash-joined title path. The view
 * is mapped as keyless ViewTree rows. The view is flagged for creation only from schema version 1.
 * The script itself skips creation when the view already exists. The view name mapped below must
 * equal the name the script builds with {0}, so {0} must receive the repository name.
 */
using Elvavex.Contents;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Elvavex.WebModules.Models
{
    public class TreeContentBuilder : IContentBuilder<Tree>
    {
        IDatabaseHelper databaseHelper;
        /// <summary>
        /// False, so base builders do not run for this content type.
        /// </summary>
        public bool RunBaseBuilders { get; } = false;

        public TreeContentBuilder(IDatabaseHelper sqlServerDatabaseHelper)
        {
            databaseHelper = sqlServerDatabaseHelper;
        }

        public virtual void OnModelCreating(RepositoryDbContext ctx, ModelBuilder modelBuilder, string repositoryName, Schema schema, string defaultTableName)
        {
            // The table is named repositoryName.schemaName and keyed by the Tree UUID.
            modelBuilder.Entity(ctx.GetEntityType(typeof(Tree))).ToTable($"{repositoryName}.{schema.Name}").HasKey(nameof(Tree.UUID));
            // At schema version 0 the view script is registered but not flagged for creation.
            bool createView = schema.Version >= 1;

            // Inside the EXEC string, quotes are doubled to escape them. The recursive step
            // appends the child's title with " / ", and each row keeps its root's parent UUID,
            // with null replaced by an empty string. For a node A with child B, the view yields A
            // under A with path "A", B under B with path "B", and B under A with path "A / B".
            databaseHelper.AddScriptItem(schema, new SqlScriptItem()
            {
                Name = "VIEW_ViewTree",
                ForCreate = createView,
                CheckIfObjectExits = false,
                Sql = @"
IF OBJECT_ID('[dbo].[{0}.ViewTree]') IS NULL
BEGIN
	EXEC('CREATE VIEW [dbo].[{0}.ViewTree] AS
	WITH CategoryParentTree AS
	(
		SELECT UUID as RootUUID, UUID, CAST(Title AS nvarchar(2048)) as TitlePath, isnull(ParentTreeUUID,'''') as ParentTreeUUID, FolderName FROM [{0}.Tree] 

		UNION ALL

		SELECT st.RootUUID as rootUUID, rh.UUID, CAST(st.TitlePath + '' / '' + rh.Title AS nvarchar(2048)), st.ParentTreeUUID, rh.FolderName FROM [{0}.Tree] rh
		INNER JOIN CategoryParentTree st ON rh.ParentTreeUUID = st.UUID 
	)
	select * from CategoryParentTree cst'); 
END",
            });
            // The view has no key, because one node appears once for each of its ancestors and
            // once for itself.
            modelBuilder.Entity<ViewTree>().HasNoKey().ToView(repositoryName + ".ViewTree");
        }
    }


    /// <summary>
    /// One row of the view: a node (UUID) reached from a root (RootUUID), with the title path
    /// between them, the root's parent and the node's folder name.
    /// </summary>
    public class ViewTree
    {
        public string UUID { get; set; }
        public string RootUUID { get; set; }
        public string? ParentTreeUUID { get; set; }
        public string? TitlePath { get; set; }
        public string? FolderName { get; set; }
    }


}
