/*
 * Holds what an editor needs to choose the StateConfig that a content item refers to: the target
 * viewed as a reference, every config of the site, and the one matching the stored UUID.
 */
namespace Elvavex.WebModules.Components.Editors;

using System.Collections.Generic;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;

[EditableControl(ControlType = "StatesConfigEditor", ControlRender = EditableControlRenderType.Inner)]
public partial class StatesConfigEditor : EditableContentComponentBase
{
    #region Privates

    private IStateConfigReference config;
    /// <summary>
    /// Null when the stored UUID matches no listed config.
    /// </summary>
    private StateConfig selectedConfig;
    private IEnumerable<StateConfig> allConfigs;

    #endregion

    public StatesConfigEditor()
    {
    }
}
