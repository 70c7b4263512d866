// Stand-in for the Elvavex CMS framework: dictionary, URL, enum and property-setting extensions.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

namespace Elvavex.Helpers;

public static class DictionaryHelper
{
    /// <summary>The value under <paramref name="key"/> converted to <typeparamref name="T"/>; <paramref name="defaultValue"/> when missing or not convertible.</summary>
    public static T GetValue<T>(this IDictionary dictionary, object key, T defaultValue = default!)
    {
        if (dictionary == null || key == null || !dictionary.Contains(key)) return defaultValue;
        return ValueConverter.TryConvert(dictionary[key], typeof(T), out var value) ? (T)value! : defaultValue;
    }

    public static void SetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        => dictionary[key] = value;
}

public static class UriHelper
{
    /// <summary>The URI with the given query parameters set; a null value removes the parameter.</summary>
    public static Uri ChangeQuery(this Uri uri, IDictionary<string, object> changes)
    {
        var query = QueryHelpers.ParseQuery(uri.Query);
        var parameters = new List<KeyValuePair<string, string?>>();
        foreach (var (name, values) in query)
        {
            if (changes.ContainsKey(name)) continue;
            foreach (var value in values) parameters.Add(new(name, value));
        }
        foreach (var (name, value) in changes)
            if (value != null) parameters.Add(new(name, Convert.ToString(value, CultureInfo.InvariantCulture)));

        var builder = new UriBuilder(uri) { Query = "" };
        var withoutQuery = builder.Uri.GetComponents(UriComponents.SchemeAndServer | UriComponents.Path, UriFormat.UriEscaped);
        return new Uri(QueryHelpers.AddQueryString(withoutQuery, parameters) + uri.Fragment);
    }

    /// <summary>The query parameter <paramref name="name"/> of the URL converted to <typeparamref name="T"/>; <paramref name="defaultValue"/> when missing or not convertible.</summary>
    public static T GetParam<T>(this string url, string name, T defaultValue)
    {
        if (string.IsNullOrEmpty(url)) return defaultValue;
        var start = url.IndexOf('?');
        if (start < 0) return defaultValue;
        var end = url.IndexOf('#', start);
        var query = QueryHelpers.ParseQuery(end < 0 ? url[start..] : url[start..end]);
        var match = query.FirstOrDefault(it => string.Equals(it.Key, name, StringComparison.OrdinalIgnoreCase));
        if (match.Key == null || match.Value.Count == 0) return defaultValue;
        return ValueConverter.TryConvert(match.Value[0], typeof(T), out var value) ? (T)value! : defaultValue;
    }
}

public static class ObjectHelper
{
    /// <summary>Sets the public writable properties named by the keys (any case) to the converted values; other keys are skipped.</summary>
    public static T SetProperties<T>(this T target, IEnumerable<KeyValuePair<string, object>> values)
    {
        if (target == null || values == null) return target;
        foreach (var (name, raw) in values)
        {
            var property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite || property.GetIndexParameters().Length > 0) continue;
            if (ValueConverter.TryConvert(raw, property.PropertyType, out var value))
                property.SetValue(target, value);
        }
        return target;
    }
}

public static class EnumHelper
{
    /// <summary>The [Description] text of the enum value, else its name.</summary>
    public static string GetEnumDescription(this Enum value)
        => value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
}

internal static class ValueConverter
{
    public static bool TryConvert(object? raw, Type type, out object? value)
    {
        value = null;
        var underlying = Nullable.GetUnderlyingType(type);
        if (raw == null || raw is string { Length: 0 } && type != typeof(string))
            return !type.IsValueType || underlying != null;
        if (type.IsInstanceOfType(raw))
        {
            value = raw;
            return true;
        }
        var target = underlying ?? type;
        try
        {
            if (raw is JsonElement json)
            {
                value = json.Deserialize(type);
                return true;
            }
            if (target.IsEnum)
            {
                value = raw is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, raw);
                return true;
            }
            if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                value = Convert.ChangeType(raw, target, CultureInfo.InvariantCulture);
                return true;
            }
            var converter = TypeDescriptor.GetConverter(target);
            if (converter.CanConvertFrom(raw.GetType()))
            {
                value = converter.ConvertFrom(null, CultureInfo.InvariantCulture, raw);
                return true;
            }
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException or JsonException or NotSupportedException)
        {
        }
        return false;
    }
}
