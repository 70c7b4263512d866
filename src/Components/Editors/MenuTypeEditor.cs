/*
 * Registers a function-rendered editable control of type MenuTypeEditor. It only outputs a fixed
 * notice that menu-type editing is not implemented here and that BlazorAdmin should be used; it
 * has no state, parameters or events.
 */
using Elvavex.Config;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Diagnostics.CodeAnalysis;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;

namespace Elvavex.WebModules.Components.Editors;

[EditableControl(ControlType = "MenuTypeEditor", ControlRender = EditableControlRenderType.Function)]
[SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
public class MenuTypeEditor : EditableContentComponentBase {
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<div class=\"custom-edit-menu-page\">\r\n    Not implemented in WebModules. Use BlazorAdmin\r\n</div>");
    }
}
