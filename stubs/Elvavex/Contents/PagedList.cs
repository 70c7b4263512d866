// Stand-in for the Elvavex CMS framework: paged lists of contents.
using System.Collections;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Elvavex.Contents;

public interface IPagedList
{
    int PageIndex { get; }
    int PageSize { get; }
    int TotalCount { get; }
    int PageCount { get; }

    /// <summary>
    /// The page indexes to offer: the first, the last and up to <paramref name="maxPagesVisible"/>
    /// around the current one; a false value marks a gap ("...") whose key is the next page beyond
    /// the shown ones.
    /// </summary>
    IEnumerable<KeyValuePair<int, bool>> GetPages(int maxPagesVisible);
}

/// <summary>
/// A page of items in a JSON-friendly form (items as JSON elements), so a
/// <see cref="PagedList{T}"/> can be persisted through prerendering and turned back.
/// </summary>
public class PagedList : IPagedList
{
    internal static readonly JsonSerializerOptions ItemJson = new()
    {
        // Read-only properties (such as lazily loaded parents) are left out.
        IgnoreReadOnlyProperties = true,
    };

    public JsonElement[] Items { get; set; } = [];
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    [JsonIgnore]
    public int PageCount => PagedListMath.PageCount(PageSize, TotalCount);

    public IEnumerable<KeyValuePair<int, bool>> GetPages(int maxPagesVisible) => PagedListMath.Pages(PageIndex, PageCount, maxPagesVisible);

    /// <summary>The list as <c>PagedList&lt;<paramref name="itemType"/>&gt;</c>.</summary>
    public dynamic GetPagedList(Type itemType)
    {
        var items = Array.CreateInstance(itemType, Items.Length);
        for (int i = 0; i < Items.Length; i++)
            items.SetValue(Items[i].Deserialize(itemType, ItemJson), i);
        return Activator.CreateInstance(typeof(PagedList<>).MakeGenericType(itemType), items, PageIndex, PageSize, TotalCount)!;
    }
}

public class PagedList<T> : IPagedList, IEnumerable<T>
{
    public PagedList(T[] items, int pageIndex, int pageSize, int totalCount)
    {
        Items = items ?? [];
        PageIndex = pageIndex;
        PageSize = pageSize;
        TotalCount = totalCount;
    }

    public static PagedList<T> Empty => new([], 0, 0, 0);

    public T[] Items { get; }
    public int PageIndex { get; }
    public int PageSize { get; }
    public int TotalCount { get; }
    public int PageCount => PagedListMath.PageCount(PageSize, TotalCount);

    public IEnumerable<KeyValuePair<int, bool>> GetPages(int maxPagesVisible) => PagedListMath.Pages(PageIndex, PageCount, maxPagesVisible);

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public static implicit operator PagedList(PagedList<T> list)
        => list == null ? null! : new PagedList
        {
            Items = list.Items.Select(it => JsonSerializer.SerializeToElement(it, it?.GetType() ?? typeof(T), PagedList.ItemJson)).ToArray(),
            PageIndex = list.PageIndex,
            PageSize = list.PageSize,
            TotalCount = list.TotalCount,
        };
}

public static class PagedListExtensions
{
    /// <summary>Page <paramref name="pageIndex"/> (from 0) of <paramref name="pageSize"/> items; size 0 gives all items.</summary>
    public static PagedList<T> GetPagedList<T>(this IQueryable<T> query, int pageIndex, int pageSize)
    {
        if (pageSize <= 0)
        {
            var all = query.ToArray();
            return new PagedList<T>(all, 0, 0, all.Length);
        }
        pageIndex = Math.Max(0, pageIndex);
        var total = query.Count();
        var items = query.Skip(pageIndex * pageSize).Take(pageSize).ToArray();
        return new PagedList<T>(items, pageIndex, pageSize, total);
    }
}

internal static class PagedListMath
{
    public static int PageCount(int pageSize, int totalCount)
        => pageSize > 0 ? (totalCount + pageSize - 1) / pageSize : (totalCount > 0 ? 1 : 0);

    public static IEnumerable<KeyValuePair<int, bool>> Pages(int pageIndex, int pageCount, int maxPagesVisible)
    {
        if (pageCount <= 0) yield break;
        maxPagesVisible = Math.Max(1, maxPagesVisible);
        int start = Math.Max(0, Math.Min(pageIndex - maxPagesVisible / 2, pageCount - maxPagesVisible));
        int end = Math.Min(pageCount - 1, start + maxPagesVisible - 1);

        if (start > 0) yield return new(0, true);
        if (start > 1) yield return new(start - 1, false);
        for (int i = start; i <= end; i++) yield return new(i, true);
        if (end < pageCount - 2) yield return new(end + 1, false);
        if (end < pageCount - 1) yield return new(pageCount - 1, true);
    }
}
