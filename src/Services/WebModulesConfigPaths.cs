/*
 * Stores ModuleManager configs as {0}/Modules/{1}.json; every other service keeps the base path.
 */
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.WebModules.Configs;

namespace Elvavex.WebModules.Services;

public class WebModulesConfigPaths : WebConfigPaths
{
    public override string GetPath(object service)
    {
        switch (service)
        {
            case ModuleManager:
                return "{0}/Modules/{1}.json";
        }
        return base.GetPath(service);
    }
}
