// Stand-in for the Elvavex CMS framework: AsActual, Save and Delete of persistables and contents.
using System.Reflection;
using System.Runtime.ExceptionServices;
using Elvavex.Contents;
using Elvavex.Persistency;

namespace Elvavex.Helpers;

/// <summary>
/// Persistables go through the registered <see cref="IPersistableService{T}"/> (of the static
/// type, else of the runtime type); contents through their own Save and Delete.
/// </summary>
public static class PersistableHelper
{
    /// <summary>The stored item that <paramref name="item"/> names; null (or, when asked, an exception) when none is stored.</summary>
    public static T AsActual<T>(this T item, bool throwIfMissing = false) where T : IPersistable
    {
        if (item == null) return default!;
        var actual = (T)call(item, typeof(T), nameof(IPersistableService<T>.Get))!;
        if (actual == null && throwIfMissing)
            throw new KeyNotFoundException($"{item.GetType().Name} '{item.UUID}' is not stored.");
        return actual!;
    }

    /// <summary>The stored item, or <paramref name="item"/> itself (not saved) after <paramref name="init"/> when none is stored.</summary>
    public static T AsActualOrCreate<T>(this T item, Action<T>? init = null) where T : IPersistable
    {
        var actual = item.AsActual();
        if (actual != null) return actual;
        init?.Invoke(item);
        return item;
    }

    /// <summary>Saves a content through its own Save, a persistable through its service.</summary>
    public static T Save<T>(this T item) where T : class
    {
        if (item is ContentBase content) content.Save();
        else if (item is IPersistable persistable) call(persistable, typeof(T), nameof(IPersistableService<IPersistable>.Save));
        else throw new ArgumentException($"{item?.GetType().FullName ?? "null"} is neither a content nor a persistable.", nameof(item));
        return item;
    }

    /// <summary>Deletes a content through its own Delete, a persistable through its service.</summary>
    public static void Delete<T>(this T item) where T : class
    {
        if (item is ContentBase content) content.Delete();
        else if (item is IPersistable persistable) call(persistable, typeof(T), nameof(IPersistableService<IPersistable>.Delete));
        else throw new ArgumentException($"{item?.GetType().FullName ?? "null"} is neither a content nor a persistable.", nameof(item));
    }

    private static object? call(IPersistable item, Type staticType, string methodName)
    {
        ArgumentNullException.ThrowIfNull(item);
        foreach (var type in new[] { staticType, item.GetType() }.Distinct().Where(t => typeof(IPersistable).IsAssignableFrom(t)))
        {
            var serviceType = typeof(IPersistableService<>).MakeGenericType(type);
            var service = resolve(serviceType);
            if (service == null) continue;
            try
            {
                return serviceType.GetMethod(methodName)!.Invoke(service, [item]);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
        throw new InvalidOperationException($"No IPersistableService is registered for {item.GetType().FullName}.");
    }

    private static object? resolve(Type serviceType)
    {
        var method = typeof(Environment).GetMethod(nameof(Environment.GetService))!.MakeGenericMethod(serviceType);
        try
        {
            return method.Invoke(null, [null, false]);
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            throw;
        }
    }
}
