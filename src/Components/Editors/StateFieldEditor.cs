/*
 * Declares the fields that a state picker editor shares across its partial class: the field it
 * renders with a lookup of states, and the state configuration taken from its control parameter.
 */
namespace Elvavex.WebModules.Components.Editors;

using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;

[EditableControl(ControlType = "StateEditor", ControlRender = EditableControlRenderType.Inner)]
public partial class StateFieldEditor : EditableContentComponentBase
{
    #region Privates

    /// <summary>
    /// Built from Field.Clone() on each parameter update, with a lookup editor listing the
    /// configured states.
    /// </summary>
    private EditableFieldInfo innerField;
    private IStateConfig config;

    #endregion

    public StateFieldEditor()
    {
    }
}
