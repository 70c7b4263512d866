using Elvavex.Config;
using System;
using System.Xml.Serialization;
using Elvavex.Contents;

namespace Elvavex.WebModules.Configs;

public abstract class ModuleConfigBase : ConfigBase, IModuleConfig
{
	protected string ConfigPrefix { get; set; }
    public string ModuleKey { get; set; }    //this need from property AddModule.Content.ModuleKey
    public string ParentConfig { get; set; }
	public string MenuTitle { get; set; } // title in the navigation

	public string ContentComponent { get; set; } // module internal component used in content display - default is ContentComponent
    public string DetailComponent { get; set; } // module internal component used in content detail display - default is ContentDetailComponent
    public string SiteName { get; set; }
    public bool IsLocalized { get; set; }
    public string OriginalSite { get; set; }

    public ModuleConfigBase()
    {
        // The runtime type name is used, so each derived config gets its own UUID prefix.
        ConfigPrefix = GetType().Name;
    }

    public override string UUID
    {
        // The getter rebuilds the UUID from ConfigPrefix and ModuleKey on every read. Example:
        // BannerConfig with key "top" gives "BannerConfig.top".
        get => uuid = string.IsNullOrEmpty(ModuleKey) ? ConfigPrefix : ConfigPrefix + "." + ModuleKey;
        set
        {
            base.UUID = value;
            // Takes back the key after the prefix and separator, so "BannerConfig.top" sets
            // ModuleKey to "top". A value that is only the prefix leaves ModuleKey unchanged.
            if(value.StartsWith(ConfigPrefix) && value.Length > ConfigPrefix.Length+1) ModuleKey = value[(ConfigPrefix.Length+1)..];
        }
    }
}
