// Stand-in for the Elvavex CMS framework: events between the components of one request or circuit.
using System.Reflection;

namespace Elvavex.Web.EventBus;

public interface IScopedEventBus
{
    /// <summary>Adds a subscriber; its public HandleAsync(T) methods receive the published messages of type T.</summary>
    void Subscribe(object subscriber);

    /// <summary>Calls HandleAsync of every subscriber that takes the message's type, one after another.</summary>
    Task PublishAsync<T>(T message);
}

/// <summary>Scoped. Subscribers are held weakly, so a disposed component that is no longer referenced drops out.</summary>
public class ScopedEventBus : IScopedEventBus
{
    private readonly List<WeakReference<object>> subscribers = new();

    public void Subscribe(object subscriber)
    {
        ArgumentNullException.ThrowIfNull(subscriber);
        lock (subscribers)
        {
            subscribers.RemoveAll(it => !it.TryGetTarget(out _));
            if (!subscribers.Any(it => it.TryGetTarget(out var s) && ReferenceEquals(s, subscriber)))
                subscribers.Add(new WeakReference<object>(subscriber));
        }
    }

    public async Task PublishAsync<T>(T message)
    {
        if (message == null) return;
        List<object> targets;
        lock (subscribers)
            targets = subscribers.Select(it => it.TryGetTarget(out var s) ? s : null).Where(it => it != null).ToList();

        foreach (var target in targets)
        {
            var handler = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(it => it.Name == "HandleAsync")
                .Select(it => (method: it, parameters: it.GetParameters()))
                .Where(it => it.parameters.Length == 1 && it.parameters[0].ParameterType.IsInstanceOfType(message))
                .OrderByDescending(it => depth(it.parameters[0].ParameterType))
                .Select(it => it.method)
                .FirstOrDefault();
            if (handler == null) continue;
            if (handler.Invoke(target, [message]) is Task task) await task;
        }
    }

    /// <summary>How far down the type hierarchy a type lies, so the most specific handler wins.</summary>
    private static int depth(Type type)
    {
        var d = 0;
        for (var t = type; t != null; t = t.BaseType) d++;
        return d;
    }
}
