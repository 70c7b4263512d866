// Stand-in for the Elvavex CMS framework: the database of one repository (EF Core on SQLite).
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Elvavex.Helpers;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Elvavex.Contents;

/// <summary>
/// One SQLite file per repository ("{DataFolder}/Databases/{repository}.sqlite"), one table
/// "{repository}.{schema}" per content type, created (or given missing columns) on first use.
/// </summary>
public class RepositoryDbContext : DbContext
{
    private static readonly ConcurrentDictionary<string, bool> ensured = new();
    private static readonly ConcurrentDictionary<string, object> fileLocks = new();

    private readonly string databasePath;

    private RepositoryDbContext(string repositoryName)
    {
        if (string.IsNullOrWhiteSpace(repositoryName) || repositoryName.Contains("..")
            || repositoryName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            throw new ArgumentException($"'{repositoryName}' is not a valid repository name.", nameof(repositoryName));

        RepositoryName = repositoryName;
        var folder = Path.Combine(Environment.Current.DataFolder, "Databases");
        Directory.CreateDirectory(folder);
        databasePath = Path.GetFullPath(Path.Combine(folder, repositoryName + ".sqlite"));
        SchemaTypes = ContentTypeCatalog.SchemaTypes();
        var services = Environment.Services;
        ModelKey = $"{repositoryName}|{(services == null ? 0 : RuntimeHelpers.GetHashCode(services))}|"
            + string.Join(",", SchemaTypes.Select(it => it.Type.FullName));
    }

    internal string RepositoryName { get; }
    internal string ModelKey { get; }
    internal IReadOnlyList<(Schema Schema, Type Type)> SchemaTypes { get; }

    /// <summary>Opens the repository's database, creating missing tables and columns first.</summary>
    public static RepositoryDbContext Create(string repositoryName)
    {
        var ctx = new RepositoryDbContext(repositoryName);
        try
        {
            ctx.ensureTables();
        }
        catch
        {
            ctx.Dispose();
            throw;
        }
        return ctx;
    }

    internal static RepositoryDbContext OpenWithoutSchemaCheck(string repositoryName) => new(repositoryName);

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlite(new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString());
        optionsBuilder.ReplaceService<IModelCacheKeyFactory, RepositoryModelCacheKeyFactory>();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        foreach (var (schema, type) in SchemaTypes)
        {
            var tableName = $"{RepositoryName}.{schema.Name}";
            var entity = modelBuilder.Entity(type);
            // Every content type is a table of its own, also a subclass of another content type.
            entity.HasBaseType((Type?)null);
            entity.ToTable(tableName);
            entity.HasKey(nameof(ContentBase.UUID));
            // References to other contents are not columns.
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (isContentReference(property.PropertyType))
                    entity.Ignore(property.Name);

            var builders = findBuilders(type);
            if (builders.Count == 0 || builders.Any(it => (bool)it.ServiceType.GetProperty(nameof(IContentBuilder<ContentBase>.RunBaseBuilders))!.GetValue(it.Builder)!))
            {
                var defaultType = typeof(DefaultContentBuilder<>).MakeGenericType(type);
                builders.Insert(0, (typeof(IContentBuilder<>).MakeGenericType(type), Activator.CreateInstance(defaultType)!));
            }
            foreach (var (serviceType, builder) in builders)
                invoke(serviceType.GetMethod(nameof(IContentBuilder<ContentBase>.OnModelCreating))!, builder,
                    [this, modelBuilder, RepositoryName, schema, tableName]);
        }

        modelBuilder.Entity<ContentCategoryLink>(b =>
        {
            b.ToTable($"{RepositoryName}.ContentCategories");
            b.HasKey(it => new { it.ContentUUID, it.CategoryKey, it.CategoryUUID });
            b.HasIndex(it => it.CategoryUUID);
        });
        modelBuilder.Entity<ContentTranslation>(b =>
        {
            b.ToTable($"{RepositoryName}.ContentTranslations");
            b.HasKey(it => new { it.ContentUUID, it.Language, it.Property });
        });
    }

    /// <summary>
    /// The type stored for <paramref name="contentType"/>'s schema: the type itself, or the
    /// registered subclass that takes its table.
    /// </summary>
    public Type GetEntityType(Type contentType)
    {
        var name = Schema.For(contentType).Name;
        var stored = SchemaTypes.FirstOrDefault(it => string.Equals(it.Schema.Name, name, StringComparison.OrdinalIgnoreCase)).Type;
        return stored != null && contentType.IsAssignableFrom(stored) ? stored : contentType;
    }

    /// <summary>
    /// Inserts or updates <paramref name="content"/>: sets its repository, dates, Visible,
    /// ParentPath and Level, and makes a UserKey when it has none.
    /// </summary>
    public void Save(ContentBase content, bool saveChanges = true)
    {
        ArgumentNullException.ThrowIfNull(content);
        var type = content.GetType();
        var entityType = Model.FindEntityType(type)
            ?? throw new InvalidOperationException($"Content type '{type.FullName}' is not stored in repository '{RepositoryName}'.");

        if (string.IsNullOrEmpty(content.UUID)) content.UUID = Guid.NewGuid().ToString();
        content.Repository = RepositoryName;
        var existing = Find(type, content.UUID) as ContentBase;
        var now = DateTime.UtcNow;
        if (content.UtcCreationDate == default) content.UtcCreationDate = existing?.UtcCreationDate ?? now;
        if (content.UtcCreationDate == default) content.UtcCreationDate = now;
        content.UtcLastModificationDate = now;
        content.Visible = content.Published;
        setParentPath(content, type);
        if (string.IsNullOrEmpty(content.UserKey)) content.UserKey = newUserKey(content, entityType);

        if (existing == null)
            Add(content);
        else if (!ReferenceEquals(existing, content))
            Entry(existing).CurrentValues.SetValues(content);

        if (saveChanges) SaveChanges();
    }

    internal void DeleteContent(ContentBase content)
    {
        var stored = Find(content.GetType(), content.UUID);
        if (stored != null) Remove(stored);
        var uuid = content.UUID;
        Set<ContentCategoryLink>().RemoveRange(Set<ContentCategoryLink>().Where(it => it.ContentUUID == uuid || it.CategoryUUID == uuid));
        Set<ContentTranslation>().RemoveRange(Set<ContentTranslation>().Where(it => it.ContentUUID == uuid));
        SaveChanges();
        ContentExtensions.DeleteStoredFiles(content);
    }

    /// <summary>The categories <paramref name="content"/> is linked to under <paramref name="categoryKey"/>.</summary>
    public IQueryable<TCategory> GetCategories<TContent, TCategory>(TContent content, string categoryKey)
        where TContent : ContentBase
        where TCategory : ContentBase
    {
        var uuid = content.UUID;
        var key = categoryKey ?? "";
        var linked = Set<ContentCategoryLink>().Where(it => it.ContentUUID == uuid && it.CategoryKey == key).Select(it => it.CategoryUUID);
        return Set<TCategory>().Where(it => linked.Contains(it.UUID));
    }

    /// <summary>Links <paramref name="content"/> to <paramref name="category"/>; stored by SaveChanges.</summary>
    public void AddToCategory<TContent, TCategory>(TContent content, TCategory category, string categoryKey)
        where TContent : ContentBase
        where TCategory : ContentBase
    {
        var key = categoryKey ?? "";
        if (Set<ContentCategoryLink>().Find(content.UUID, key, category.UUID) == null)
            Add(new ContentCategoryLink { ContentUUID = content.UUID, CategoryKey = key, CategoryUUID = category.UUID });
    }

    /// <summary>Removes the link of <paramref name="content"/> to <paramref name="category"/>; stored by SaveChanges.</summary>
    public void RemoveFromCategory<TContent, TCategory>(TContent content, TCategory category, string categoryKey)
        where TContent : ContentBase
        where TCategory : ContentBase
    {
        var link = Set<ContentCategoryLink>().Find(content.UUID, categoryKey ?? "", category.UUID);
        if (link != null) Remove(link);
    }

    private void setParentPath(ContentBase content, Type type)
    {
        if (string.IsNullOrEmpty(content.ParentUUID))
        {
            content.ParentPath = null;
            content.Level = 0;
            return;
        }
        // A parent of the same type carries its own path; a parent elsewhere starts the path.
        var parent = content.ParentUUID == content.UUID ? null : Find(type, content.ParentUUID) as ContentBase;
        content.ParentPath = (parent?.ParentPath ?? "") + "|" + content.ParentUUID;
        content.Level = (parent?.Level ?? 0) + 1;
    }

    private string? newUserKey(ContentBase content, IEntityType entityType)
    {
        var attribute = content.GetType().GetCustomAttribute<UserKeyAttribute>();
        var source = attribute == null ? null : content.GetType().GetProperty(attribute.PropertyName)?.GetValue(content);
        var key = StringHelper.ToUrlKey(Convert.ToString(source, System.Globalization.CultureInfo.InvariantCulture));
        if (string.IsNullOrEmpty(key)) return null;

        var table = this.GetService<ISqlGenerationHelper>().DelimitIdentifier(entityType.GetTableName()!);
        var connection = Database.GetDbConnection();
        Database.OpenConnection();
        try
        {
            var candidate = key;
            for (int n = 2; ; n++)
            {
                using var command = connection.CreateCommand();
                command.CommandText = $"SELECT COUNT(*) FROM {table} WHERE \"UserKey\" = $key AND \"UUID\" <> $uuid";
                command.Parameters.Add(new SqliteParameter("$key", candidate));
                command.Parameters.Add(new SqliteParameter("$uuid", content.UUID));
                var taken = Convert.ToInt64(command.ExecuteScalar()) > 0
                    || ChangeTracker.Entries<ContentBase>().Any(it => it.Entity != content && it.Entity.GetType() == content.GetType()
                        && it.Entity.UUID != content.UUID && it.Entity.UserKey == candidate);
                if (!taken) return candidate;
                candidate = $"{key}-{n}";
            }
        }
        finally
        {
            Database.CloseConnection();
        }
    }

    private void ensureTables()
    {
        var key = databasePath + "\n" + ModelKey;
        if (ensured.ContainsKey(key) && File.Exists(databasePath)) return;
        lock (fileLocks.GetOrAdd(databasePath, _ => new object()))
        {
            if (ensured.ContainsKey(key) && File.Exists(databasePath)) return;
            var created = createMissingTablesAndColumns();
            reportSkippedScripts(created);
            ensured[key] = true;
        }
    }

    private List<string> createMissingTablesAndColumns()
    {
        var existing = readTables();
        var designModel = this.GetService<IDesignTimeModel>().Model;
        var operations = this.GetService<IMigrationsModelDiffer>().GetDifferences(null, designModel.GetRelationalModel());
        var todo = new List<MigrationOperation>();
        var createdTables = new List<string>();
        foreach (var operation in operations)
        {
            switch (operation)
            {
                case CreateTableOperation create when !existing.ContainsKey(create.Name):
                    todo.Add(create);
                    createdTables.Add(create.Name);
                    break;
                case CreateTableOperation create:
                    foreach (var column in create.Columns.Where(it => !existing[create.Name].Contains(it.Name)))
                    {
                        // SQLite adds a NOT NULL column only with a default value.
                        if (!column.IsNullable && column.DefaultValue == null && column.DefaultValueSql == null)
                            column.DefaultValue = column.ClrType == typeof(string) ? "" : Activator.CreateInstance(column.ClrType);
                        column.Table = create.Name;
                        todo.Add(column);
                    }
                    break;
                case CreateIndexOperation index when createdTables.Contains(index.Table):
                    todo.Add(index);
                    break;
            }
        }
        if (todo.Count == 0) return createdTables;

        var commands = this.GetService<IMigrationsSqlGenerator>().Generate(todo, designModel);
        var connection = this.GetService<IRelationalConnection>();
        connection.Open();
        try
        {
            foreach (var command in commands)
                command.ExecuteNonQuery(connection);
        }
        finally
        {
            connection.Close();
        }
        return createdTables;
    }

    private Dictionary<string, HashSet<string>> readTables()
    {
        var result = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        var connection = Database.GetDbConnection();
        Database.OpenConnection();
        try
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                using var reader = command.ExecuteReader();
                while (reader.Read())
                    result[reader.GetString(0)] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }
            foreach (var (table, columns) in result)
            {
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT name FROM pragma_table_info($table)";
                command.Parameters.Add(new SqliteParameter("$table", table));
                using var reader = command.ExecuteReader();
                while (reader.Read()) columns.Add(reader.GetString(0));
            }
        }
        finally
        {
            Database.CloseConnection();
        }
        return result;
    }

    /// <summary>
    /// The script items given to IDatabaseHelper are SQL Server's (T-SQL); this database is SQLite,
    /// so they are not run. Objects they would make (such as the ViewTree view) are missing here.
    /// </summary>
    private void reportSkippedScripts(List<string> createdTables)
    {
        if (Environment.Services?.GetService<IDatabaseHelper>() is not DatabaseHelper helper) return;
        var logger = Environment.Services.GetService<ILoggerFactory>()?.CreateLogger<RepositoryDbContext>();
        foreach (var (schema, _) in SchemaTypes)
            foreach (var item in helper.ScriptItems(schema.Name))
                if (!item.ForCreate || createdTables.Contains($"{RepositoryName}.{schema.Name}"))
                    logger?.LogInformation("Script '{Script}' of schema '{Schema}' is not run: it is SQL Server's and repository '{Repository}' is SQLite.",
                        item.Name, schema.Name, RepositoryName);
    }

    private List<(Type ServiceType, object Builder)> findBuilders(Type type)
    {
        var result = new List<(Type, object)>();
        if (Environment.Services == null) return result;
        for (var t = type; t != null && t != typeof(ContentBase); t = t.BaseType)
        {
            var serviceType = typeof(IContentBuilder<>).MakeGenericType(t);
            foreach (var builder in Environment.Services.GetServices(serviceType))
                if (builder != null) result.Add((serviceType, builder));
        }
        return result;
    }

    private static bool isContentReference(Type type)
    {
        if (typeof(ContentBase).IsAssignableFrom(type)) return true;
        var element = type.IsArray ? type.GetElementType()
            : type.IsGenericType ? type.GetGenericArguments().FirstOrDefault() : null;
        return element != null && typeof(ContentBase).IsAssignableFrom(element) && typeof(System.Collections.IEnumerable).IsAssignableFrom(type);
    }

    private static object? invoke(MethodInfo method, object target, object?[] args)
    {
        try
        {
            return method.Invoke(target, args);
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            throw;
        }
    }
}

/// <summary>A link of a content to a category (another content) under a category key.</summary>
internal sealed class ContentCategoryLink
{
    public string ContentUUID { get; set; } = "";
    public string CategoryKey { get; set; } = "";
    public string CategoryUUID { get; set; } = "";
}

/// <summary>The value of one property of a content in one language.</summary>
internal sealed class ContentTranslation
{
    public string ContentUUID { get; set; } = "";
    public string Language { get; set; } = "";
    public string Property { get; set; } = "";
    public string? Value { get; set; }
}

/// <summary>Keeps one EF model per repository (table names carry the repository name).</summary>
internal sealed class RepositoryModelCacheKeyFactory : IModelCacheKeyFactory
{
    public object Create(DbContext context, bool designTime)
        => context is RepositoryDbContext repository ? (repository.ModelKey, designTime) : (context.GetType(), designTime);
}

/// <summary>Maps content type <typeparamref name="T"/> when a repository model is built.</summary>
public interface IContentBuilder<T> where T : ContentBase
{
    /// <summary>Whether the default mapping runs too (otherwise this builder replaces it).</summary>
    bool RunBaseBuilders { get; }

    void OnModelCreating(RepositoryDbContext ctx, ModelBuilder modelBuilder, string repositoryName, Schema schema, string defaultTableName);
}

/// <summary>
/// The default mapping: table "{repository}.{schema}", key UUID, an index on UserKey and on the
/// key column of each [Contents.ForeignKey] navigation (which is not a column).
/// </summary>
public class DefaultContentBuilder<T> : IContentBuilder<T> where T : ContentBase
{
    public bool RunBaseBuilders { get; set; }

    public virtual void OnModelCreating(RepositoryDbContext ctx, ModelBuilder modelBuilder, string repositoryName, Schema schema, string defaultTableName)
    {
        var type = ctx.GetEntityType(typeof(T));
        var entity = modelBuilder.Entity(type);
        entity.ToTable(defaultTableName);
        entity.HasKey(nameof(ContentBase.UUID));
        entity.HasIndex(nameof(ContentBase.UserKey));
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var foreignKey = property.GetCustomAttribute<ForeignKeyAttribute>();
            if (foreignKey == null) continue;
            entity.Ignore(property.Name);
            entity.HasIndex(foreignKey.PropertyName);
        }
    }
}
