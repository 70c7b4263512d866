/*
 * Persists module configs as files and resolves each stored entry to its concrete config type.
 * Entries are first read untyped through an internal UnknownModule store. The config name before
 * the first '.' of the UUID is found by reflection, instantiated with the site and module key, and
 * loaded through the IPersistableService registered for that type. A map from config names to
 * parent content UUIDs is kept in the current HTTP context items, so all ModuleManagers within one
 * request share it.
 */
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvavex.WebModules.Services;

public class ModuleManager : FilePersistableServiceBase<IModuleConfig>
{
    private const string MODULE_UUIDS = nameof(MODULE_UUIDS);
    private Dictionary<string, string?> parentUUDs = new Dictionary<string, string?>();
    private FilePersistableServiceBase<UnknownModule> internalPersistable;
    private HttpContextService contextService;

    public ModuleManager(ConfigSerializer serializer, ConfigPaths cfgPath, IMemoryCache cache, HttpContextService contextService) : base(serializer, cfgPath, cache)
    {
        internalPersistable = new FilePersistableServiceBase<UnknownModule>(serializer, cfgPath, cache);
        this.contextService = contextService;
        var ctx = contextService.GetContext();
        var dic = ctx?.Items;
        parentUUDs = dic == null ? null : (Dictionary<string, string?>)dic[MODULE_UUIDS];
        if (parentUUDs == null)
        {
            parentUUDs = new Dictionary<string, string?>();
            // Without an HTTP context, the map belongs to this instance alone.
            if (dic != null) dic[MODULE_UUIDS] = parentUUDs;
        }
        useFullCache = true;
    }

    public IEnumerable<IModuleConfig> All(string siteName)
    {
        var result = internalPersistable.All(new UnknownModule() { UUID = "*", SiteName = siteName })
            .Select(it => GetModuleTargetConfig(it.UUID.Split('.')[0], it.SiteName, it.ModuleKey));
        return result;
    }

    public IModuleConfig GetModuleTargetConfig(string UUID, string siteName)
    {
        if (string.IsNullOrEmpty(UUID)) throw new ArgumentException($"'{nameof(UUID)}' cannot be null or empty.", nameof(UUID));

        var parts = UUID.Split('.');
        // A UUID without '.' yields an empty module key.
        return GetModuleTargetConfig(parts[0], siteName, parts.Length > 1 ? parts[1] : "");
    }

    public IModuleConfig GetModuleTargetConfig(string configName, string siteName, string moduleKey)
    {
        var configType = ReflectionHelper.FindType(configName, true);
        if (configType == null)
            throw new Exception($"Cannot find type for module config '{configName}'");

        IModuleConfig config = (IModuleConfig)Activator.CreateInstance(configType);
        config.ModuleKey = moduleKey;
        config.SiteName = siteName;
        object[] args = [config];
        // GetModuleConfig is invoked generically with the concrete type, so the matching
        // IPersistableService<T> is resolved. The new instance serves only as the lookup key.
        return (IModuleConfig)ReflectionHelper.InvokeGeneric(this.GetType(), this, [configType], nameof(GetModuleConfig), ref args);
    }
    public T GetModuleConfig<T>(T dummy) where T : IPersistable
    {
        var service = Environment.GetService<IPersistableService<T>>(null);
        return service.Get(dummy);
    }

    public string? GetParentContentUUID(string configUUID)
    {
        return parentUUDs.GetValue<string?>(configUUID, null);
    }

    public void SetParentContentUUID(string configUUID, string UUID)
    {
        parentUUDs.SetValue<string, string?>(configUUID, UUID);
    }

    public class UnknownModule : ModuleConfigBase
    {
        public override string? UUID { get; set; }

        public string ConfigName { get => base.ConfigPrefix; }
    }
}
