// Stand-in for the Elvavex CMS framework: dynamic page items and the services that render them.
using System.Collections;
using System.Reflection;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Models
{
    /// <summary>One module placed on a page: its type (the key of its page item service) and its parameters.</summary>
    public class DynamicPageItem
    {
        public string UUID { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>The _DependencyKey of the <see cref="Elvavex.Web.Services.DynamicPage.IPageItemKeyService"/> that renders it.</summary>
        public string TypeName { get; set; }

        public Dictionary<string, object> Parameters { get; set; } = new();

        /// <summary>The page holding the item (set when the item is initialized or rendered; not stored).</summary>
        [JsonIgnore]
        public Page Page { get; set; }
    }
}

namespace Elvavex.Web.Services.DynamicPage
{
    /// <summary>Sets up and renders the page items of one type.</summary>
    public interface IPageItemKeyService
    {
        /// <summary>The item type (<see cref="DynamicPageItem.TypeName"/>) this service serves.</summary>
        string _DependencyKey { get; }

        /// <summary>Sets up an item placed on the page (fills its default parameters); the caller saves the page.</summary>
        void Init(Page page, DynamicPageItem item);

        /// <summary>The item's component with the item's parameters.</summary>
        RenderFragment Render(DynamicPageItem item);
    }

    public class PageItemParameter
    {
        public string Name { get; set; }
        public object DefaultValue { get; set; }
    }

    /// <summary>A page item service rendering the component <typeparamref name="TComponent"/>.</summary>
    public abstract class PageItemServiceBase<TComponent> : IPageItemKeyService where TComponent : IComponent
    {
        private readonly List<PageItemParameter> defaultParameters = new();

        /// <summary>The item being set up by <see cref="Init"/>.</summary>
        protected DynamicPageItem currentItem;

        public abstract string _DependencyKey { get; }

        protected void AddDefaultParameter(string name, string title, EditFieldType fieldType, object defaultValue)
        {
            defaultParameters.RemoveAll(it => it.Name == name);
            defaultParameters.Add(new PageItemParameter { Name = name, DefaultValue = defaultValue });
        }

        /// <summary>Sets the parameter of the item being set up when it has no value (null or empty text).</summary>
        protected void SetParameterIfNull(string name, object value)
        {
            if (currentItem == null) throw new InvalidOperationException("SetParameterIfNull is only valid during Init.");
            currentItem.Parameters ??= new();
            if (!currentItem.Parameters.TryGetValue(name, out var old) || old == null || (old is string s && s.Length == 0)
                || (old is JsonElement e && (e.ValueKind == JsonValueKind.Null || (e.ValueKind == JsonValueKind.String && e.GetString() == ""))))
                currentItem.Parameters[name] = value;
        }

        /// <summary>Links the item to the page and gives it the default value of each parameter it lacks.</summary>
        public virtual void Init(Page page, DynamicPageItem item)
        {
            ArgumentNullException.ThrowIfNull(item);
            currentItem = item;
            item.Page = page;
            item.Parameters ??= new();
            foreach (var parameter in defaultParameters)
                if (!item.Parameters.Keys.Any(it => string.Equals(it, parameter.Name, StringComparison.OrdinalIgnoreCase)))
                    item.Parameters[parameter.Name] = parameter.DefaultValue;
        }

        /// <summary>Items are editable by signed-in users.</summary>
        public virtual bool IsEditable(DynamicPageItem item, IPrincipal user) => user?.Identity?.IsAuthenticated == true;

        /// <summary>
        /// Opens <typeparamref name="TComponent"/> with those parameters of the item that the component
        /// declares as [Parameter] (names ignoring case), converted to the parameter's type.
        /// </summary>
        public virtual RenderFragment Render(DynamicPageItem item)
        {
            var properties = typeof(TComponent).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(it => it.CanWrite && it.GetCustomAttribute<ParameterAttribute>() != null)
                .GroupBy(it => it.Name)
                .Select(it => it.First())
                .ToList();
            var parameters = item?.Parameters ?? [];
            var values = new List<KeyValuePair<string, object>>();
            foreach (var property in properties)
            {
                var key = parameters.ContainsKey(property.Name) ? property.Name
                    : parameters.Keys.FirstOrDefault(it => string.Equals(it, property.Name, StringComparison.OrdinalIgnoreCase));
                if (key != null) values.Add(new(property.Name, convert(parameters[key], property.PropertyType)));
            }
            return builder =>
            {
                builder.OpenComponent<TComponent>(0);
                builder.AddMultipleAttributes(1, values);
                builder.CloseComponent();
            };
        }

        private static object convert(object value, Type type)
        {
            if (value == null) return null;
            if (type.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is JsonElement element)
                return target.IsArray && element.ValueKind == JsonValueKind.String ? convert(element.GetString(), type) : element.Deserialize(type);
            if (target == typeof(string)) return value is IEnumerable list and not string ? string.Join(",", list.Cast<object>()) : value.ToString();
            if (target.IsEnum) return Enum.Parse(target, value.ToString(), true);
            // A list edited as one line of text ("a, b") holds its items separated by commas.
            if (target.IsArray && value is string text) value = text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (target.IsArray && value is IEnumerable items)
            {
                var elementType = target.GetElementType();
                var converted = items.Cast<object>().Select(it => convert(it, elementType)).ToArray();
                var array = Array.CreateInstance(elementType, converted.Length);
                Array.Copy(converted, array, converted.Length);
                return array;
            }
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A type of page item offered when an item is added to a page.</summary>
    public class DynamicPageType
    {
        public string Key { get; init; }
        public string Title { get; init; }
        public bool Visible { get; init; }

        /// <summary>Whether the type may be added in the context (the item being added); null: always.</summary>
        public Func<EditableContext, bool> Condition { get; init; }
    }

    /// <summary>The page item types that can be added to pages.</summary>
    public class DynamicPageItemEditable
    {
        private static readonly List<DynamicPageType> pageTypes = new();

        /// <summary>Adds (or replaces) the item type <paramref name="key"/>.</summary>
        public static void AddPageType(string key, string title, bool visible, Func<EditableContext, bool> condition)
        {
            lock (pageTypes)
            {
                pageTypes.RemoveAll(it => it.Key == key);
                pageTypes.Add(new DynamicPageType { Key = key, Title = title, Visible = visible, Condition = condition });
            }
        }
    }
}
