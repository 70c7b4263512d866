// Stand-in for the Elvavex CMS framework: full-text search in the contents of a module.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Persistency;
using Elvavex.Web.Services.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Services;

/// <summary>
/// Searches the contents of the module config named by a config key: "ModuleKey" (a config of any
/// type whose content is T) or "ConfigType.ModuleKey".
/// </summary>
public class SearchService
{
    private const int DefaultPageSize = 10;
    private static readonly ConcurrentDictionary<Type, Type[]> configTypes = new();
    private readonly IServiceProvider services;
    private readonly FrontRequestInfoService requestInfo;

    public SearchService(IServiceProvider services, FrontRequestInfoService requestInfo)
    {
        this.services = services;
        this.requestInfo = requestInfo;
    }

    /// <summary>The stored module config of the site named by <paramref name="configKey"/> whose contents are <typeparamref name="T"/>; null when none.</summary>
    public IModuleConfig GetItemConfig<T>(string configKey, string siteName) where T : ContentBase
    {
        if (string.IsNullOrEmpty(configKey)) return null;
        var dot = configKey.IndexOf('.');
        var typeName = dot > 0 ? configKey[..dot] : null;
        var moduleKey = dot > 0 ? configKey[(dot + 1)..] : configKey;

        foreach (var type in configTypesOf(typeof(T)).Where(it => typeName == null || it.Name == typeName))
        {
            var dummy = (IModuleConfig)Activator.CreateInstance(type);
            dummy.ModuleKey = moduleKey;
            dummy.SiteName = siteName;
            var serviceType = typeof(IPersistableService<>).MakeGenericType(type);
            var service = services.GetService(serviceType);
            if (service == null) continue;
            if (serviceType.GetMethod(nameof(IPersistableService<IPersistable>.Get))!.Invoke(service, [dummy]) is IModuleConfig stored)
                return stored;
        }
        return null;
    }

    /// <summary>
    /// The contents of the config's folder in <paramref name="repositoryName"/> (else the config's
    /// repository) whose texts contain <paramref name="term"/>, ignoring case, accents and HTML tags;
    /// only published ones with <paramref name="onlyPublished"/>. One page of <paramref name="pageSize"/> (default 10).
    /// </summary>
    public IEnumerable<T> Search<T>(string term, string configKey, int pageIndex, int? pageSize, string repositoryName, bool onlyPublished) where T : ContentBase
    {
        term = simplify(term?.Trim());
        if (string.IsNullOrEmpty(term)) return [];
        var siteName = requestInfo?.GetState()?.Site?.FullName ?? repositoryName;
        var config = GetItemConfig<T>(configKey, siteName);
        var folder = stringProperty(config, "FolderName");
        var repository = string.IsNullOrEmpty(repositoryName) ? stringProperty(config, "RepositoryName") : repositoryName;
        if (string.IsNullOrEmpty(repository)) return [];

        using var ctx = RepositoryDbContext.Create(repository);
        IQueryable<T> query = ctx.Set<T>();
        if (!string.IsNullOrEmpty(folder)) query = query.Where(it => it.FolderName == folder);
        if (onlyPublished) query = query.Where(it => it.Published);

        var textProperties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(it => it.PropertyType == typeof(string) && it.CanRead && it.GetIndexParameters().Length == 0
                && it.DeclaringType != typeof(ContentBase) && typeof(ContentBase).IsAssignableFrom(it.DeclaringType))
            .ToArray();
        var size = pageSize is > 0 ? pageSize.Value : DefaultPageSize;
        return query.AsEnumerable()
            .Where(item => textProperties.Any(p => simplify(p.GetValue(item) as string)?.Contains(term, StringComparison.Ordinal) == true))
            .Skip(Math.Max(0, pageIndex) * size)
            .Take(size)
            .ToList();
    }

    /// <summary>The item's title: from its registered SEO service, else its Title property, else its user key.</summary>
    public string GetItemTitle<T>(string configKey, T item) where T : ContentBase
    {
        if (item == null) return null;
        var title = services.GetService<ISeoModelService<T>>()?.GetTitle(item);
        if (string.IsNullOrEmpty(title)) title = item.GetType().GetProperty("Title")?.GetValue(item) as string;
        return string.IsNullOrEmpty(title) ? item.UserKey ?? item.UUID : title;
    }

    private static string stringProperty(object item, string name)
        => item?.GetType().GetProperty(name)?.GetValue(item) as string;

    /// <summary>Text without HTML tags and accents, in lower case.</summary>
    private static string simplify(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
        try
        {
            var decomposed = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(decomposed.Length);
            foreach (var c in decomposed)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            text = sb.ToString();
        }
        catch (PlatformNotSupportedException)
        {
        }
        return text.ToLowerInvariant();
    }

    /// <summary>Module config types that have a generic base over the content type (e.g. a content config of T).</summary>
    private static Type[] configTypesOf(Type contentType) => configTypes.GetOrAdd(contentType, t =>
        AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { return ex.Types.Where(it => it != null); }
            })
            .Where(it => it.IsClass && !it.IsAbstract && !it.ContainsGenericParameters
                && typeof(IModuleConfig).IsAssignableFrom(it) && it.GetConstructor(Type.EmptyTypes) != null
                && hasGenericBaseOver(it, t))
            .ToArray());

    private static bool hasGenericBaseOver(Type type, Type argument)
    {
        for (var b = type.BaseType; b != null; b = b.BaseType)
            if (b.IsGenericType && b.GetGenericArguments().Contains(argument)) return true;
        return false;
    }
}
