/*
 * Renders a field as a lookup of configured state names and sends each pick to StateService
 * instead of writing the value itself. SetParametersAsync reads the config and builds the lookup
 * field before the base lifecycle runs. onChange cancels the edit and applies the chosen state.
 * When that state has mail configs, it first asks whether mails should be sent.
 */
namespace Elvavex.WebModules.Components.Editors;

using System;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;

public partial class StateFieldEditor : EditableContentComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddContent(0, this.editableService.RenderFieldEditor(this.innerField, this.Editable, this.EditableContext, this.onChange, default));
    }

    [Inject]
    StateService stateService { get; set; } = null!;


    public override async Task SetParametersAsync(ParameterView parameters)
    {
        parameters.SetParameterProperties(this);
        // The control parameter must be a ControlParam<IStateConfig>, or this cast throws.
        this.config = ((ControlParam<IStateConfig>)this.ControlParam).Param;

        if (this.config == null) throw new Exception("StateConfig cannot be null");

        this.innerField = this.Field.Clone()!;
        // Keys are state names and labels are titles, falling back to the name when Title is null;
        // a duplicate Name makes ToDictionary throw.
        this.innerField.WithLookupEditor(() => new DictionaryLookupOptions<string>(this.config.States.ToDictionary(it => it.Name, it => it.Title ?? it.Name)));

        // Parameters were already applied above, so the base receives an empty view and has
        // nothing to reassign.
        await base.SetParametersAsync(ParameterView.Empty);
    }

    private async Task onChange(ValueChangeEventArgs<object> e)
    {
        // A value that is not a string makes this cast throw; a value matching no state leaves the
        // edit cancelled with nothing applied.
        var state = this.config.States.FirstOrDefault(it => it.Name == (string)e.Value);
        // Always cancelled, so the new state reaches the content only through
        // StateService.ChangeState.
        e.Cancel = true;
        if (state != null)
        {
            if (state.MailConfigsUUIDs?.Any() == true)
            {
                await this.modalService.ShowConfirmAsync("Změna stavu", "Chcete zaslat e-maily pro stav?", async b =>
                {
                    // Mail is sent only when the answer is yes; any other answer still changes
                    // the state, just without mail.
                    await this.stateService.ChangeState((ContentBase)this.Target, state, this.config.SiteName, b == ModalButtonType.Yes, true);
                    return true;
                });
            }
            else
            {
                await this.stateService.ChangeState((ContentBase)this.Target, state, this.config.SiteName, false, true);
            }
        }
    }
}
