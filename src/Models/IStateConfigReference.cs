/*
 * Lets a module config point to a state config by UUID, and loads that state config for a given
 * site.
 */
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.WebModules.Configs;

namespace Elvavex.WebModules.Models
{


    public interface IStateConfigReference : IModuleConfig
    {
        string StateConfigUUID { get; set; }

        public StateConfig GetStateConfig(string siteName)
        {
            if (string.IsNullOrEmpty(StateConfigUUID)) return null;
            // The UUID must start with "StateConfig.", and the remainder is the module key:
            // "StateConfig.orders" gives "orders".
            return new StateConfig() { ModuleKey = StateConfigUUID.Substring("StateConfig.".Length), SiteName = siteName }.AsActual();
        }

        /// <summary>
        /// This is true whenever a UUID is set, even if no state config can be loaded from it.
        /// </summary>
        public bool HaveStates => !string.IsNullOrEmpty(StateConfigUUID);
    }
}
