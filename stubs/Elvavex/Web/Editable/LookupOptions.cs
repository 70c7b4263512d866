// Stand-in for the Elvavex CMS framework: lookup editors, the lists a field value is picked from.
using System.Collections;
using System.Reflection;
using Elvavex.Contents;
using Elvavex.Persistency;

namespace Elvavex.Web.Components.Editable
{
    public enum LookupType
    {
        /// <summary>A search box whose text filters the list through GetData.</summary>
        server,
        /// <summary>A checkbox for each item; the field holds every checked value.</summary>
        CheckBoxes
    }

    /// <summary>
    /// The items a lookup field offers, the text shown for each and the value stored.
    /// </summary>
    public abstract class LookupOptions
    {
        /// <summary>
        /// Multiple values kept in one text are written with this separator around each of them,
        /// e.g. "|news|sport|".
        /// </summary>
        public const string MultiCheckSeparator = "|";

        /// <summary>
        /// Not set: a plain select.
        /// </summary>
        public LookupType? LookupType { get; set; }

        public bool AllowNull { get; set; }

        /// <summary>
        /// The repository a content lookup reads; the editor fills in the target's one when empty.
        /// </summary>
        public string RepositoryName { get; set; }

        /// <summary>
        /// Turns the checked values of a multi lookup into the field's value.
        /// </summary>
        public Func<IEnumerable, object> MultiValueConverter { get; set; }

        public virtual Task<IEnumerable> GetData(string search)
        {
            return Task.FromResult<IEnumerable>(Array.Empty<object>());
        }

        public virtual string GetLookupText(object item)
        {
            return item?.ToString();
        }

        public virtual Task<string> GetSelectedText(object selectedValue)
        {
            return Task.FromResult(selectedValue?.ToString());
        }

        public virtual string GetValue(object item)
        {
            return item?.ToString();
        }
    }

    public class StringLookupOptions : LookupOptions
    {
        private readonly string[] values;

        public StringLookupOptions(string[] values) : this(false, values)
        {
        }

        public StringLookupOptions(bool allowNull, string[] values)
        {
            AllowNull = allowNull;
            this.values = values ?? Array.Empty<string>();
        }

        public override Task<IEnumerable> GetData(string search)
        {
            return Task.FromResult<IEnumerable>(values
                .Where(it => string.IsNullOrEmpty(search) || (it ?? "").Contains(search.Trim(), StringComparison.InvariantCultureIgnoreCase))
                .ToArray());
        }
    }

    /// <summary>
    /// Keys are stored, the dictionary's texts are shown.
    /// </summary>
    public class DictionaryLookupOptions<T> : LookupOptions
    {
        private readonly Dictionary<T, string> items;

        public DictionaryLookupOptions(Dictionary<T, string> items)
        {
            this.items = items;
        }

        public override Task<IEnumerable> GetData(string search)
        {
            return Task.FromResult<IEnumerable>(items
                .Where(it => string.IsNullOrEmpty(search) || (it.Value ?? "").Contains(search.Trim(), StringComparison.InvariantCultureIgnoreCase))
                .ToArray());
        }

        public override string GetLookupText(object item)
        {
            return ((KeyValuePair<T, string>)item).Value;
        }

        public override Task<string> GetSelectedText(object selectedValue)
        {
            var text = selectedValue == null ? null : items.FirstOrDefault(it => it.Key?.ToString() == selectedValue.ToString()).Value;
            return Task.FromResult(text ?? selectedValue?.ToString());
        }

        public override string GetValue(object item)
        {
            return ((KeyValuePair<T, string>)item).Key?.ToString();
        }
    }

    /// <summary>
    /// Contents of type <typeparamref name="T"/> from a repository: LookupKey is the stored property
    /// (UUID by default), LookupFields are shown and searched (without LookupFields, the key).
    /// </summary>
    public class ContentLookupOptions<T> : LookupOptions where T : ContentBase
    {
        public string LookupKey { get; set; } = nameof(ContentBase.UUID);

        public string[] LookupFields { get; set; }

        public override Task<IEnumerable> GetData(string search)
        {
            using var ctx = RepositoryDbContext.Create(RepositoryName);
            var items = ctx.Set<T>().ToList()
                .Where(it => string.IsNullOrEmpty(search) || GetLookupText(it).Contains(search.Trim(), StringComparison.InvariantCultureIgnoreCase))
                .OrderBy(GetLookupText)
                .ToArray();
            return Task.FromResult<IEnumerable>(items);
        }

        public override string GetLookupText(object item)
        {
            var fields = LookupFields?.Length > 0 ? LookupFields : new[] { LookupKey };
            return string.Join(" ", fields.Select(it => read(item, it)?.ToString()).Where(it => !string.IsNullOrEmpty(it)));
        }

        public override Task<string> GetSelectedText(object selectedValue)
        {
            var value = selectedValue?.ToString();
            if (string.IsNullOrEmpty(value)) return Task.FromResult("");
            using var ctx = RepositoryDbContext.Create(RepositoryName);
            var item = ctx.Set<T>().ToList().FirstOrDefault(it => read(it, LookupKey)?.ToString() == value);
            return Task.FromResult(item == null ? value : GetLookupText(item));
        }

        public override string GetValue(object item)
        {
            return read(item, LookupKey)?.ToString();
        }

        private static object read(object item, string property)
        {
            return item?.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance)?.GetValue(item);
        }
    }
}

namespace Elvavex.Web.Services.Editable.Options
{
    using Elvavex.Web.Components.Editable;

    /// <summary>
    /// The stored items of one site (from GetSiteName); the UUID is stored and shown.
    /// </summary>
    public class SitePersistableLookupOptions<T> : LookupOptions where T : class, ISitePersistable, new()
    {
        private readonly IPersistableService<T> service;

        public SitePersistableLookupOptions(IPersistableService<T> service)
        {
            this.service = service;
        }

        public Func<string> GetSiteName { get; set; }

        public override Task<IEnumerable> GetData(string search)
        {
            var all = service.All(new T { UUID = "*", SiteName = GetSiteName?.Invoke() });
            return Task.FromResult<IEnumerable>(all
                .Where(it => string.IsNullOrEmpty(search) || (it.UUID ?? "").Contains(search.Trim(), StringComparison.InvariantCultureIgnoreCase))
                .OrderBy(it => it.UUID)
                .ToArray());
        }

        public override string GetLookupText(object item)
        {
            return ((T)item).UUID;
        }

        public override string GetValue(object item)
        {
            return ((T)item).UUID;
        }
    }
}
