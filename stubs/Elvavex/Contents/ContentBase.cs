// Stand-in for the Elvavex CMS framework: content items stored in a repository database.
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Contents;

/// <summary>
/// A content item: one row of the table "{repository}.{schema}" in the repository's database.
/// </summary>
public abstract class ContentBase
{
    private static readonly Regex formatField = new(@"\{([A-Za-z_][A-Za-z0-9_]*(?:\.[A-Za-z_][A-Za-z0-9_]*)*)(?::([^}]*))?\}", RegexOptions.Compiled);

    protected ContentBase(string schemaName)
    {
        SchemaName = schemaName;
        init();
    }

    /// <summary>Sets the defaults of a new item; called from the constructor.</summary>
    protected virtual void init()
    {
        UUID = Guid.NewGuid().ToString();
        Published = true;
        Visible = true;
    }

    public string UUID { get; set; }
    /// <summary>URL-safe key, unique in its table; filled on save from the [UserKey] property when empty.</summary>
    public string? UserKey { get; set; }
    public string? Repository { get; set; }
    public string? FolderName { get; set; }
    public string? ParentUUID { get; set; }
    /// <summary>"|" + UUID of each ancestor, root first; set on save from ParentUUID.</summary>
    public string? ParentPath { get; set; }
    /// <summary>Number of ancestors; set on save from ParentUUID.</summary>
    public int Level { get; set; }
    public bool Published { get; set; }
    /// <summary>Whether visitors see the item; set from Published on save.</summary>
    public bool Visible { get; set; }
    public int Sequence { get; set; }
    public string SchemaName { get; set; }
    public DateTime UtcCreationDate { get; set; }
    public DateTime UtcLastModificationDate { get; set; }

    public virtual int Priority => 0;

    /// <summary>The properties that hold paths of files belonging to the item (see SetFile).</summary>
    public virtual IEnumerable<Expression<Func<ContentBase, string>>> GetFileProperties() => [];

    /// <summary>Fills each "{Property}" or "{Property:format}" of <paramref name="format"/> from this item.</summary>
    public string ToString(string format)
    {
        if (string.IsNullOrEmpty(format)) return format ?? "";
        return formatField.Replace(format, match =>
        {
            object? value = this;
            foreach (var name in match.Groups[1].Value.Split('.'))
            {
                var property = value?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null) return match.Value;
                value = property.GetValue(value);
            }
            if (value is IFormattable formattable && match.Groups[2].Success)
                return formattable.ToString(match.Groups[2].Value, CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
        });
    }

    /// <summary>Inserts or updates the item in its repository.</summary>
    public void Save()
    {
        using var ctx = RepositoryDbContext.Create(requireRepository());
        ctx.Save(this);
    }

    /// <summary>
    /// Deletes the item, its category links and the files stored for it by SetFile, then raises the
    /// delete event on the item's editable, so the editable's own step runs.
    /// </summary>
    public void Delete()
    {
        using (var ctx = RepositoryDbContext.Create(requireRepository()))
            ctx.DeleteContent(this);
        var editable = Environment.GetService<EditableService>(required: false)?.GetEditable(this);
        editable?.OnEvent(new EditableEventArgs(EditState.Deleted, new EditableContext(this, null, false))).GetAwaiter().GetResult();
    }

    /// <summary>A new item of <typeparamref name="T"/>: the registered service when there is one.</summary>
    public static T Create<T>() where T : ContentBase
    {
        var item = Environment.Services?.GetService<T>();
        return item ?? Activator.CreateInstance<T>();
    }

    /// <summary>A new instance of every non-abstract content type that is <typeparamref name="T"/> or derives from it.</summary>
    public static IEnumerable<T> Descendants<T>() where T : ContentBase
        => ContentTypeCatalog.AllTypes()
            .Where(type => typeof(T).IsAssignableFrom(type))
            .Select(type => (T)Activator.CreateInstance(type)!);

    private string requireRepository()
        => string.IsNullOrEmpty(Repository)
            ? throw new InvalidOperationException($"Content '{UUID}' ({SchemaName}) has no repository.")
            : Repository;
}

[AttributeUsage(AttributeTargets.Class)]
public class SchemaAttribute : Attribute
{
    public SchemaAttribute(string name, int version)
    {
        Name = name;
        Version = version;
    }

    public string Name { get; }
    public int Version { get; }
}

/// <summary>Names the property from which an empty UserKey is made on save.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class UserKeyAttribute : Attribute
{
    public UserKeyAttribute(string propertyName)
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }
}

/// <summary>
/// Marks a navigation to another content whose UUID is held by <see cref="PropertyName"/>. The
/// navigation is not a column; the key column gets an index.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ForeignKeyAttribute : Attribute
{
    public ForeignKeyAttribute(string propertyName)
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }
}

/// <summary>Name and version of a content type's table.</summary>
public class Schema
{
    public Schema(string name, int version)
    {
        Name = name;
        Version = version;
    }

    public string Name { get; }
    public int Version { get; }

    internal static Schema For(Type contentType)
    {
        var attribute = contentType.GetCustomAttribute<SchemaAttribute>();
        return new Schema(attribute?.Name ?? contentType.Name, attribute?.Version ?? 1);
    }
}
