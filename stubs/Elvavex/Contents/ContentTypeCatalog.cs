// Stand-in for the Elvavex CMS framework: the content types found in the loaded assemblies.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Contents;

/// <summary>
/// Every non-abstract ContentBase type of the loaded assemblies, and the one type per schema name
/// that a repository table stores.
/// </summary>
internal static class ContentTypeCatalog
{
    private static readonly object sync = new();
    private static int scannedAssemblies = -1;
    private static Type[] allTypes = [];

    public static Type[] AllTypes()
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        lock (sync)
        {
            if (assemblies.Length != scannedAssemblies)
            {
                allTypes = assemblies
                    .Where(a => !a.IsDynamic && referencesContents(a))
                    .SelectMany(loadableTypes)
                    .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                        && typeof(ContentBase).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                    .Distinct()
                    .OrderBy(t => t.FullName, StringComparer.Ordinal)
                    .ToArray();
                scannedAssemblies = assemblies.Length;
            }
            return allTypes;
        }
    }

    /// <summary>
    /// Schema name → stored type. When several types share a schema name (a subclass inherits the
    /// [Schema] attribute), the one registered as keyed ContentBase for that name wins, else the
    /// least derived.
    /// </summary>
    public static IReadOnlyList<(Schema Schema, Type Type)> SchemaTypes()
    {
        var result = new List<(Schema, Type)>();
        foreach (var group in AllTypes().GroupBy(t => Schema.For(t).Name, StringComparer.OrdinalIgnoreCase))
        {
            Type? registered = null;
            try
            {
                registered = Environment.Services?.GetKeyedService<ContentBase>(group.Key)?.GetType();
            }
            catch (InvalidOperationException)
            {
                // No keyed services in this provider.
            }
            var chosen = group.FirstOrDefault(t => t == registered)
                ?? group.OrderBy(depth).ThenBy(t => t.FullName, StringComparer.Ordinal).First();
            result.Add((Schema.For(chosen), chosen));
        }
        return result;
    }

    private static int depth(Type type)
    {
        int d = 0;
        for (var t = type; t != null; t = t.BaseType) d++;
        return d;
    }

    private static bool referencesContents(Assembly assembly)
        => assembly == typeof(ContentBase).Assembly
            || assembly.GetReferencedAssemblies().Any(n => n.Name == typeof(ContentBase).Assembly.GetName().Name);

    private static IEnumerable<Type> loadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null)!;
        }
    }
}
