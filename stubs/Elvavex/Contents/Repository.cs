// Stand-in for the Elvavex CMS framework: repositories.
using System.Text.Json.Serialization;
using Elvavex.Config;

namespace Elvavex.Contents;

/// <summary>A content repository, stored as "Repositories/{Name}.json".</summary>
public class Repository : ConfigBase
{
    public Repository()
    {
    }

    public Repository(string name)
    {
        Name = name;
    }

    public string Name { get; set; }

    public string DisplayName { get; set; }

    [JsonIgnore]
    public override string UUID
    {
        get => Name;
        set => Name = value;
    }
}
