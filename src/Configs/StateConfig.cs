/*
 * Module config listing named states and the name of the initial one.
 */
using System.Collections.Generic;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Configs;

public class StateConfig : ModuleConfigBase, Elvavex.Config.IModuleConfig, IStateConfig
{
    public List<State> States { get; set; }
    public string InitialState { get; set; }
}
