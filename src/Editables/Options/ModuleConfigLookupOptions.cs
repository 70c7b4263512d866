/*
 * Lookup source for choosing one of a site's module configurations by UUID. It asks the
 * ModuleManager taken from Environment for all configs of the site, optionally narrows them to one
 * config type, filters them by search text, and puts a blank entry first. Items are IModuleConfig
 * objects, while the value stored and shown once selected is the UUID string.
 */
using Elvavex.Config;
using Elvavex.Web.Components.Editable;
using Elvavex.WebModules.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Editables.Options
{
    public class ModuleConfigLookupOptions : LookupOptions
    {
        private ModuleManager manager;
        private string siteName;
        private Type configType;
        public ModuleConfigLookupOptions(string siteName, Type configType = null)
        {
            this.siteName = siteName;
            manager = Environment.GetService<ModuleManager>();
            this.configType = configType;
            // Null is allowed, and GetData offers a matching blank entry for clearing the choice.
            AllowNull = true;
        }
        public override Task<IEnumerable> GetData(string search)
        {
            // Null configs are skipped. When configType is set, a config passes only if its
            // runtime type is that type or derives from it or implements it; the search is a
            // case-insensitive substring test on UUID.
            IEnumerable<IModuleConfig> result = manager
                .All(siteName)
                .Where(it => it != null && (configType == null || it.GetType().IsAssignableTo(configType)))                
                .Where(it => string.IsNullOrEmpty(search) || it.UUID.Contains(search, StringComparison.InvariantCultureIgnoreCase));

            // The placeholder UnknownModule with an empty UUID always comes first, whatever the
            // search, and its GetValue is "" rather than null.
            result = new IModuleConfig[]
            {
               new ModuleManager.UnknownModule()
                {
                    UUID = ""
                }
            }.Union(result);

            return Task.FromResult((IEnumerable)result);
        }

        public override string GetLookupText(object item)
        {
            // Only a null item gets the fallback text "nezadáno"; the blank entry has UUID "" and
            // so shows as empty.
            return ((IModuleConfig)item)?.UUID ?? "nezadáno";
        }

        public override Task<string> GetSelectedText(object selectedValue)
        {
            // Accepts either a config object or an already stored UUID string; any other type
            // gives null.
            return Task.FromResult(selectedValue is IModuleConfig config ? config.UUID : selectedValue as string);
        }

        public override string GetValue(object item)
        {
            return ((IModuleConfig)item)?.UUID;
        }
    }
}
