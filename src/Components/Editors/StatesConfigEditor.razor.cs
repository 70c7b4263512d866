/*
 * Lets an editor pick, create or edit the StateConfig that the target content refers to by UUID.
 * reloadData reads every config for the site, views the target as IStateConfigReference and finds
 * the config matching its stored UUID. It runs on each parameter set and after every pick, create
 * or edit. A pick writes the UUID to the reference and passes it to setValue. Creating saves a new
 * config for the site and points the reference at it.
 */
namespace Elvavex.WebModules.Components.Editors;

using System;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;

public partial class StatesConfigEditor : EditableContentComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "editable-field  editable-field-statesconfig editable-field-type-Custom");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "form-group");
        __builder.AddMarkupContent(4, "<label>States</label>\r\n        ");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "custom-edit-multi-lookup");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "input-group mb-1");
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "custom-edit-lookup");
        __builder.OpenElement(11, "select");
        __builder.AddAttribute(12, "class", "custom-select");
        // Both this handler and the oninput binder write StateConfigUUID; only selectConfig also
        // calls setValue and reloads.
        __builder.AddAttribute(13, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.selectConfig));
        __builder.AddAttribute(14, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(this.config.StateConfigUUID));
        __builder.AddAttribute(15, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => this.config.StateConfigUUID = __value, this.config.StateConfigUUID));
        __builder.SetUpdatesAttributeName("value");
        // Empty option standing for no config; choosing it stores an empty UUID.
        __builder.OpenElement(16, "option");
        __builder.CloseElement();
        foreach (var c in allConfigs)
        {
            __builder.AddMarkupContent(17, "\r\n                            ");
            // Options carry no value attribute, so each option's value is its text, the config
            // UUID.
            __builder.OpenElement(18, "option");
            __builder.AddContent(19, c.UUID);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(20, "\r\n\r\n                ");
        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "input-group-append");
        __builder.OpenElement(23, "button");
        __builder.AddAttribute(24, "title", "Add new config");
        __builder.AddAttribute(25, "class", "btn btn-secondary");
        __builder.AddAttribute(26, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.addConfig));
        __builder.AddMarkupContent(27, "<i class=\"fas fa-plus-circle\"></i>");
        __builder.CloseElement();
        // Editing is offered only once a config of the list has been chosen.
        if (this.selectedConfig != null)
        {
            __builder.OpenElement(28, "button");
            __builder.AddAttribute(29, "title", "Edit config");
            __builder.AddAttribute(30, "class", "btn btn-secondary");
            __builder.AddAttribute(31, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.editStateConfig));
            __builder.AddMarkupContent(32, "<i class=\"fas fa-edit mr-2\"></i>");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Inject]
    StateService stateService { get; set; } = null!;


    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // Runs on every parameter set so the list and selection follow the current Target; no
        // re-render is requested because one follows this method.
        await this.reloadData();
    }

    private async Task selectConfig(ChangeEventArgs e)
    {
        // A null value becomes the empty string, the same as choosing the blank option.
        var val = (string)e.Value ?? "";
        this.config.StateConfigUUID = val;
        await this.setValue(val);

        // Passing true re-renders so the edit button follows the new selection.
        await this.reloadData(true);
    }

    private async Task reloadData(bool invokeStateChanged = false)
    {
        // Queried again on each reload so configs created or edited through the modals show up.
        this.allConfigs = this.stateService.AllStateConfigs(this.site.FullName)!;

        // Target must implement IStateConfigReference, or this cast throws.
        this.config = (IStateConfigReference)this.Target;
        // An empty UUID or one not in the list leaves selectedConfig null, which hides the edit
        // button.
        this.selectedConfig = this.allConfigs.FirstOrDefault(it => it.UUID == this.config.StateConfigUUID)!;

        if (invokeStateChanged)
        {
            // StateHasChanged goes through InvokeAsync so it runs on the component's dispatcher.
            await this.InvokeAsync(StateHasChanged);
        }
    }

    protected async Task addConfig()
    {
        await this.modalService.ShowInputAsync<string>("New State config", "ModuleKey", async (b, value) =>
        {
            // Only Button1 creates a config; any other button does nothing.
            if (b == ModalButtonType.Button1)
            {
                // An empty or null key throws inside the callback before anything is saved.
                if (string.IsNullOrEmpty(value)) throw new Exception("ModuleKey cannot be empty");
                var cfg = new StateConfig { SiteName = this.site.FullName, ModuleKey = value };
                cfg.Save();

                // The reference now points at the new config, which the reload then finds and
                // selects.
                this.config.StateConfigUUID = cfg.UUID;
                await this.reloadData(true);
            }
        });
    }

    protected async Task editStateConfig()
    {
        // Offered only when the stored UUID matches a listed config, so selectedConfig is set.
        await this.modalService.EditableAsync<StateConfig>("Edit State config", default, new EditableContext(this.selectedConfig, this.config?.ModuleKey, false, default), async (b, cfg) =>
        {
            // The list is reloaded only when the callback gets true; either way true is returned
            // to the modal.
            if (b)
            {
                await this.reloadData(true);
            }

            return true;
        });
    }
}
