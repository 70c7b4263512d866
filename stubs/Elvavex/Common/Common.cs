// Stand-in for the Elvavex CMS framework: services chosen by a key.
namespace Elvavex.Common;

public interface IKeyService<TKey>
{
    /// <summary>The higher one wins when several services answer the same key.</summary>
    int Priority { get; }

    /// <summary>0 when the service answers the key.</summary>
    int CompareKey(TKey compareTo);
}

/// <summary>Picks, among every registered <typeparamref name="TService"/>, the one for a key.</summary>
public class KeyDependencyFactory<TService, TKey> where TService : IKeyService<TKey>
{
    private readonly IEnumerable<TService> services;

    public KeyDependencyFactory(IEnumerable<TService> services)
    {
        this.services = services;
    }

    /// <summary>The matching service of the highest priority, or null when none matches.</summary>
    public TService GetKeyService(TKey key)
    {
        return services.Where(it => it.CompareKey(key) == 0)
            .OrderByDescending(it => it.Priority)
            .FirstOrDefault();
    }
}
