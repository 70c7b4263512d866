// Stand-in for the Elvavex CMS framework: repository schemas.
using Elvavex.Contents;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Elvavex.Web.Services;

public class RepositoryService
{
    /// <summary>
    /// The schema of <typeparamref name="T"/> in repository <paramref name="repositoryName"/>.
    /// With <paramref name="create"/> the repository's missing tables and columns are created;
    /// without it, null is returned when the table does not exist yet.
    /// </summary>
    public Schema CheckSchema<T>(string repositoryName, bool create) where T : ContentBase
    {
        using var ctx = create ? RepositoryDbContext.Create(repositoryName) : RepositoryDbContext.OpenWithoutSchemaCheck(repositoryName);
        var type = ctx.GetEntityType(typeof(T));
        var table = ctx.Model.FindEntityType(type)?.GetTableName()
            ?? throw new InvalidOperationException($"Content type '{typeof(T).FullName}' is not stored in repository '{repositoryName}'.");
        if (!create && !tableExists(ctx, table)) return null!;
        return Schema.For(type);
    }

    private static bool tableExists(RepositoryDbContext ctx, string table)
        => ctx.Database.SqlQuery<int>($"SELECT COUNT(*) AS Value FROM sqlite_master WHERE type = 'table' AND name = {table}").AsEnumerable().First() > 0;
}
