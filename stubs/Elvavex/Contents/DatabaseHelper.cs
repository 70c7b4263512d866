// Stand-in for the Elvavex CMS framework: database scripts and schema upgrades given by modules.
using System.Collections.Concurrent;
using System.Reflection;

namespace Elvavex.Contents;

/// <summary>Keeps the SQL script items and the schema upgrades that modules give for their schemas.</summary>
public interface IDatabaseHelper
{
    void AddScriptItem(string schemaName, SqlScriptItem item);
    void AddScriptItem(Schema schema, SqlScriptItem item);
    void AddSchemaUpgrade(string schemaName, FieldsVersionUpgrade upgrade);
}

/// <summary>
/// Keeps script items by schema and name (a later item of the same name replaces the earlier one)
/// and upgrades by schema. The scripts are SQL Server's; the SQLite repositories do not run them
/// (RepositoryDbContext logs each one it skips).
/// </summary>
public class DatabaseHelper : IDatabaseHelper
{
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, SqlScriptItem>> scripts = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, List<FieldsVersionUpgrade>> upgrades = new(StringComparer.OrdinalIgnoreCase);

    public void AddScriptItem(string schemaName, SqlScriptItem item)
        => scripts.GetOrAdd(schemaName, _ => new ConcurrentDictionary<string, SqlScriptItem>())[item.Name ?? ""] = item;

    public void AddScriptItem(Schema schema, SqlScriptItem item) => AddScriptItem(schema.Name, item);

    public void AddSchemaUpgrade(string schemaName, FieldsVersionUpgrade upgrade)
    {
        var list = upgrades.GetOrAdd(schemaName, _ => new List<FieldsVersionUpgrade>());
        lock (list)
        {
            if (!list.Any(it => it.FromVersion == upgrade.FromVersion && it.ToVersion == upgrade.ToVersion))
                list.Add(upgrade);
        }
    }

    internal IReadOnlyList<SqlScriptItem> ScriptItems(string schemaName)
        => scripts.TryGetValue(schemaName, out var items) ? items.Values.ToList() : [];
}

public class SqlScriptItem
{
    public string Name { get; set; }
    /// <summary>Run only when the schema's table is created.</summary>
    public bool ForCreate { get; set; }
    public bool CheckIfObjectExits { get; set; }
    /// <summary>The script; "{0}" stands for the repository name.</summary>
    public string Sql { get; set; }
}

/// <summary>
/// An upgrade of a schema's fields from one version to the next. On SQLite missing columns are
/// always added when a repository is opened, so the upgrade needs no script.
/// </summary>
public class FieldsVersionUpgrade
{
    public FieldsVersionUpgrade(bool addMissingFields, int fromVersion, int toVersion)
    {
        FromVersion = fromVersion;
        ToVersion = toVersion;
    }

    public int FromVersion { get; }
    public int ToVersion { get; }
}

/// <summary>Assemblies whose embedded resources under a name prefix hold schema files.</summary>
public class SchemaResourceOptions
{
    private readonly List<(Assembly Assembly, string Prefix, int Version)> sources = new();

    public void Add(Assembly assembly, string prefix, int version) => sources.Add((assembly, prefix, version));
}
