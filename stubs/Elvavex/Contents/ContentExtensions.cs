// Stand-in for the Elvavex CMS framework: loading, files and translations of content items.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Contents;

public static class ContentExtensions
{
    /// <summary>
    /// The stored item with <paramref name="content"/>'s UUID (or, without a UUID, its UserKey) in
    /// its repository; null when there is none.
    /// </summary>
    public static T AsActual<T>(this T content) where T : ContentBase
    {
        if (content == null || string.IsNullOrEmpty(content.Repository)) return null!;
        using var ctx = RepositoryDbContext.Create(content.Repository);
        var type = ctx.GetEntityType(content.GetType());
        if (ctx.Model.FindEntityType(type) == null) return null!;
        if (!string.IsNullOrEmpty(content.UUID))
            return ctx.Find(type, content.UUID) as T ?? null!;
        if (string.IsNullOrEmpty(content.UserKey)) return null!;
        var byUserKey = typeof(ContentExtensions).GetMethod(nameof(findByUserKey), BindingFlags.NonPublic | BindingFlags.Static)!
            .MakeGenericMethod(type);
        return byUserKey.Invoke(null, [ctx, content.UserKey]) as T ?? null!;
    }

    /// <summary>
    /// Stores <paramref name="stream"/> as file <paramref name="fileName"/> of the item
    /// ("/Cms_Data/Contents/{repository}/{schema}/{UUID}/{file}" under the web root) and sets the
    /// property to that path. The item is not saved.
    /// </summary>
    public static T SetFile<T>(this T content, Expression<Func<T, string>> property, Stream stream, string fileName) where T : ContentBase
    {
        if (property.Body is not MemberExpression { Member: PropertyInfo propertyInfo })
            throw new ArgumentException("The expression must name a property of the content.", nameof(property));
        var name = Path.GetFileName(fileName ?? "");
        if (string.IsNullOrWhiteSpace(name) || name == "..") throw new ArgumentException($"'{fileName}' is not a file name.", nameof(fileName));
        foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');

        var virtualPath = filesFolder(content) + "/" + name;
        var physicalPath = Environment.Current.MapVirtualPath(virtualPath);
        Directory.CreateDirectory(Path.GetDirectoryName(physicalPath)!);
        if (stream.CanSeek) stream.Position = 0;
        using (var file = File.Create(physicalPath))
            stream.CopyTo(file);
        propertyInfo.SetValue(content, virtualPath);
        return content;
    }

    /// <summary>
    /// The value of <paramref name="property"/> in <paramref name="language"/> from the
    /// repository's translations; the item's own value when there is no translation.
    /// </summary>
    public static string GetTranslated<T>(this T content, Expression<Func<T, string>> property, string language) where T : ContentBase
    {
        var value = property.Compile()(content);
        if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(content.Repository)
            || property.Body is not MemberExpression { Member: PropertyInfo propertyInfo })
            return value;
        using var ctx = RepositoryDbContext.Create(content.Repository);
        var uuid = content.UUID;
        var name = propertyInfo.Name;
        var translated = ctx.Set<ContentTranslation>()
            .Where(it => it.ContentUUID == uuid && it.Language == language && it.Property == name)
            .Select(it => it.Value)
            .FirstOrDefault();
        return string.IsNullOrEmpty(translated) ? value : translated;
    }

    /// <summary>Deletes the files of the item's file properties that SetFile stored for it.</summary>
    internal static void DeleteStoredFiles(ContentBase content)
    {
        var folder = filesFolder(content);
        foreach (var property in content.GetFileProperties())
        {
            var path = property.Compile()(content);
            if (string.IsNullOrEmpty(path) || !path.StartsWith(folder + "/", StringComparison.Ordinal)) continue;
            var physical = Environment.Current.MapVirtualPath(path);
            if (File.Exists(physical)) File.Delete(physical);
        }
        var physicalFolder = Environment.Current.MapVirtualPath(folder);
        if (Directory.Exists(physicalFolder) && !Directory.EnumerateFileSystemEntries(physicalFolder).Any())
            Directory.Delete(physicalFolder);
    }

    private static string filesFolder(ContentBase content)
        => $"/Cms_Data/Contents/{content.Repository}/{content.SchemaName}/{content.UUID}";

    private static TEntity? findByUserKey<TEntity>(RepositoryDbContext ctx, string userKey) where TEntity : ContentBase
        => ctx.Set<TEntity>().AsNoTracking().FirstOrDefault(it => it.UserKey == userKey);
}
