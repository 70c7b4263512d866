/*
 * Interface members that tie a module config to an optional state configuration, whose key is read
 * from StateConfigUUID after dropping its leading "StateConfig." characters.
 */
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Models
{
    public interface IStateConfig : IModuleConfig
    {
        string StateConfigUUID { get; set; }
        public bool HaveStates
        {
            get { return !string.IsNullOrEmpty(StateConfigUUID); }
        }

        public StateConfig GetStateConfig(string siteName)
        {
            if (string.IsNullOrEmpty(StateConfigUUID))
                return null;

            // Drops as many leading characters as "StateConfig." has, so "StateConfig.abc" gives
            // ModuleKey "abc".
            return new StateConfig()
            { ModuleKey = StateConfigUUID.Substring("StateConfig.".Length), SiteName = siteName }.AsActual();
        }
    }
}
