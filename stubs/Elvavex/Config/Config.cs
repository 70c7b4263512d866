// Stand-in for the Elvavex CMS framework: module configs and where they are stored.
using System.Text.Json;
using System.Text.Json.Serialization;
using Elvavex.Contents;
using Elvavex.Persistency;
using Elvavex.Sites;

namespace Elvavex.Config;

public interface IModuleConfig : ISitePersistable
{
    string ModuleKey { get; set; }
    string ParentConfig { get; set; }
    string MenuTitle { get; set; }
    string ContentComponent { get; set; }
}

public abstract class ConfigBase : IPersistable
{
    protected string uuid;

    public virtual string UUID
    {
        get => uuid;
        set => uuid = value;
    }

    [JsonIgnore]
    public bool IsDummy { get; internal set; } = true;
}

/// <summary>
/// Relative path of a service's JSON files under the data folder: "{0}" is the site name, "{1}"
/// the UUID. Module configs of every type share one folder per site, as their UUIDs start with
/// the config type name.
/// </summary>
public class ConfigPaths
{
    public virtual string GetPath(object service)
    {
        var itemType = ItemType(service);
        if (itemType == typeof(Site)) return "Sites/{1}.json";
        if (itemType == typeof(Repository)) return "Repositories/{1}.json";
        if (typeof(IModuleConfig).IsAssignableFrom(itemType)) return "{0}/Modules/{1}.json";
        return "{0}/" + (itemType ?? service.GetType()).Name + "/{1}.json";
    }

    /// <summary>The T of the <see cref="FilePersistableServiceBase{T}"/> the service derives from, or null.</summary>
    protected static Type ItemType(object service)
    {
        for (var type = service.GetType(); type != null; type = type.BaseType)
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FilePersistableServiceBase<>))
                return type.GetGenericArguments()[0];
        return null;
    }
}

/// <summary>
/// JSON of configs: written with the item's runtime type, enums as names, and values of
/// <see cref="object"/> properties read back as plain strings, numbers, booleans, arrays and
/// dictionaries.
/// </summary>
public class ConfigSerializer
{
    private readonly JsonSerializerOptions options = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        Converters = { new JsonStringEnumConverter(), new PlainObjectConverter() },
    };

    public string Serialize(object item) => JsonSerializer.Serialize(item, item.GetType(), options);

    public object Deserialize(string json, Type type) => JsonSerializer.Deserialize(json, type, options);

    private class PlainObjectConverter : JsonConverter<object>
    {
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    return reader.GetString();
                case JsonTokenType.True:
                case JsonTokenType.False:
                    return reader.GetBoolean();
                case JsonTokenType.Number:
                    return reader.TryGetInt64(out var l) ? (object)l : reader.GetDouble();
                case JsonTokenType.StartArray:
                    var list = new List<object>();
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                        list.Add(Read(ref reader, typeof(object), options));
                    return list.ToArray();
                case JsonTokenType.StartObject:
                    var dic = new Dictionary<string, object>();
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                    {
                        var name = reader.GetString();
                        reader.Read();
                        dic[name] = Read(ref reader, typeof(object), options);
                    }
                    return dic;
                default:
                    return null;
            }
        }

        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            if (value.GetType() == typeof(object))
            {
                writer.WriteStartObject();
                writer.WriteEndObject();
            }
            else
                JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
