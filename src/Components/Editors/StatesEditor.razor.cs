/*
 * A Blazor editor component that edits a list of State objects stored as the edited field's value.
 * It renders each state with its name, a delete button, a title input and a mail-config selector,
 * followed by an add button. SetParametersAsync reloads the list through getValue on every
 * parameter update. Each edit changes that list in place, writes the whole list back with setValue
 * and re-renders. Adds and deletes happen inside modalService dialog callbacks, so nothing changes
 * until the user confirms.
 */
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Components.Editors
{


    [EditableControl(ControlType = "StatesEditor", ControlRender = EditableControlRenderType.Editor)]
    public class StatesEditor : EditableContentComponentBase
    {

        /// <summary>
        /// The list being edited. It is replaced in SetParametersAsync, and every handler mutates
        /// it before handing the full list to setValue.
        /// </summary>
        private List<State> states;

        /// <summary>
        /// Supplies field metadata, used only to find the MailConfigsUUIDs field editor for each
        /// state.
        /// </summary>
        private IEditable stateEditable;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "editable-field  editable-field-statesconfig editable-field-type-Custom");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-group");
            builder.AddMarkupContent(4, "<label>States</label>\r\n        ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "custom-edit-states");

            // Sequence numbers repeat on every loop pass because Blazor keys them to the code
            // position, not to the item.
            foreach (var state in states)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "custom-edit-listeditors");

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "state-name");
                builder.AddContent(11, state.Name);
                builder.CloseElement();
                builder.AddMarkupContent(12, "\r\n                    ");

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "state-delete");
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "title", "Delete state");
                builder.AddAttribute(17, "class", "btn btn-secondary");
                // The lambda captures this iteration's state, since foreach variables are
                // per-iteration in C#, so each button deletes its own row.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => deleteState(state)));
                builder.AddMarkupContent(19, "<i class=\"fas fa-trash mr-2\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(20, "\r\n                    ");

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "state-title");
                builder.OpenElement(23, "input");
                builder.AddAttribute(24, "type", "text");
                builder.AddAttribute(25, "value", state.Title);
                // Change events fire when the input commits its text. The title is set first and
                // the whole list is then saved.
                builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => saveWith(() =>
                {
                    state.Title = (string)e.Value;
                    return Task.CompletedTask;
                })));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(27, "\r\n                    ");

                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "multi-select");
                builder.AddMarkupContent(30, "<span>E-maily: </span>");
                // Wraps the current state so the field editor reads and writes that state's
                // values; the other context parts are left null.
                var context = new EditableContext(state, null, null, null);
                // FirstOrDefault yields null when StateEditable exposes no field of this name.
                var field = stateEditable.GetFields(context).FirstOrDefault(it => it.Name == "MailConfigsUUIDs");
                // The callback casts the editor's value to string[], so the field editor must
                // return a string array.
                builder.AddContent(31, editableService.RenderFieldEditor(field, stateEditable, context, (ValueChangeEventArgs<object> e) => saveWith(() =>
                {
                    state.MailConfigsUUIDs = (string[])e.Value;
                    return Task.CompletedTask;
                }), null, null));
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(32, "div");
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "title", "Add new config");
            builder.AddAttribute(35, "class", "btn btn-secondary");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, addState));
            builder.AddMarkupContent(37, "<i class=\"fas fa-plus-circle\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
      
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The base call runs first so getValue reads the newly supplied parameters.
            await base.SetParametersAsync(parameters);

            // A missing value becomes an empty list, so the render loop never sees null.
            states = getValue<List<State>>() ?? new List<State>();
            this.stateEditable = new StateEditable();
        }

        /// <summary>
        /// Applies an optional mutation, then persists the full list and re-renders. A null action
        /// just saves and refreshes.
        /// </summary>
        protected async Task saveWith(Func<Task> action)
        {
            if (action != null)
                await action();
            
            await setValue(states);
            // InvokeAsync marshals the re-render onto the renderer's context, because this can run
            // from event or modal callbacks.
            await InvokeAsync(StateHasChanged);
        }

        protected async Task deleteState(State state)
        {
            

            await modalService.ShowConfirmAsync("Delete state", $"Realy want to delete state {state.Name}?", async (b) =>
            {
                // The list changes only on Yes; any other button leaves states untouched.
                if(b == ModalButtonType.Yes)
                {
                    states.Remove(state);
                    await setValue(states);
                    await InvokeAsync(StateHasChanged);
                }

                return true;
            });
        }

        protected async Task addState()
        {
           

            await modalService.ShowInputAsync<string>("New State", "ModuleKey", async (b, value) =>
            {
                if(b == ModalButtonType.Ok)
                {
                    // Empty input is rejected with an exception thrown inside the modal callback,
                    // before any change to the list.
                    if (string.IsNullOrEmpty(value))
                        throw new Exception("State name cannot be empty");

                    // The stored Name is the normalized form, while the raw text the user typed
                    // becomes the Title.
                    string name = StringHelper.FormatAsClassname(value);

                    // Duplicates are checked on the normalized name, ignoring case, so an input
                    // that normalizes to "draft" is rejected when "Draft" exists.
                    if (this.states.Any(it=> it.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                        throw new Exception($"State {name} already exist.");                   


                    var state = new State() { Name = name, Title = value };
                    // Adding, saving and re-rendering follow the same order as saveWith.
                    states.Add(state);
                    await setValue(states);
                    await InvokeAsync(StateHasChanged);
                }
            }, null);
        }
    }
}
