/*
 * Model builder for ParameterValue that keeps the default model building, then registers a SQL
 * Server script item with the database helper. The script creates a nonclustered index on
 * ParameterUUID and ParentUUID that includes Value, so lookups by parameter and parent can be
 * served from the index.
 */
using Elvavex.Contents;
using Elvavex.Web.Models;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.WebModules.Models;
public class ParameterValueContentBuilder : Contents.DefaultContentBuilder<ParameterValue>, Contents.IContentBuilder<ParameterValue>
{
	Contents.IDatabaseHelper databaseHelper;
	public ParameterValueContentBuilder(Contents.IDatabaseHelper sqlServerDatabaseHelper)
	{
		databaseHelper = sqlServerDatabaseHelper;
		RunBaseBuilders = true;
	}

	public override void OnModelCreating(RepositoryDbContext ctx, ModelBuilder modelBuilder, string repositoryName, Schema schema, string defaultTableName)
	{
		base.OnModelCreating(ctx, modelBuilder, repositoryName, schema, defaultTableName);

		string indexName = "IDX_ParameterValue_ParameterUUID_ParentUUID";
		// Inside the interpolated string, {{0}} becomes a literal {0}, which stays in the script
		// as the prefix of the table and index names. The IF NOT EXISTS check lets the script run
		// again without creating a duplicate index.
		databaseHelper.AddScriptItem(schema.Name, new SqlScriptItem()
		{
			Name = indexName,
			ForCreate = false,
			CheckIfObjectExits = false,
			Sql =
			$@"
IF NOT EXISTS(SELECT * FROM sys.indexes WHERE name = '{{0}}.{indexName}' AND object_id = OBJECT_ID('[dbo].[{{0}}.{schema.Name}]'))
BEGIN
    CREATE NONCLUSTERED INDEX [{{0}}.{indexName}] ON [dbo].[{{0}}.{schema.Name}] (
        [ParameterUUID] ASC,
	    [ParentUUID] ASC
    ) 
    INCLUDE([Value]) WITH (SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF) ON [PRIMARY]
END;"
		});
	}
}
