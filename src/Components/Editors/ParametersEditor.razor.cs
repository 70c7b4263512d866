/*
 * Edits the parameter values of the content being edited, as a dropdown for adding parameters and
 * a table of their values. OnInitialized loads the content, its current values grouped by
 * parameter into items, and the parameters on offer, all through ParameterService. A selection
 * parameter gets one row of checkboxes, and any other type gets one text row per value. Each
 * handler changes items in place and then passes every value in items, flattened into one list, to
 * setValue. setFieldValue hands such a list to SaveParameterValues.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ParameterValue = Elvavex.WebModules.Models.ParameterValue;

namespace Elvavex.WebModules.Components.Editors {
    public class ParametersEditor : Elvavex.Web.Components.EditableContentComponentBase {
        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "form-group parameter-items");
            __builder.OpenElement(2, "div");
            __builder.OpenElement(3, "select");
            // The first option has no value attribute, so its value is its own text, which matches
            // no UUID; choosing it makes addParameter do nothing.
            __builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, addParameter));
            __builder.OpenElement(5, "option");
            __builder.AddMarkupContent(6, "přidat parametr");
            __builder.CloseElement();
            // Selection parameters already in the table are left out of this list, while other
            // types stay listed so they can be added again for another value.
            foreach(var item in getAddParameters()) {
                __builder.OpenElement(7, "option");
                __builder.AddAttribute(8, "value", item.UUID);
                __builder.AddContent(9, item.Title);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            // Without a dictionary from GetItems there is nothing to list, so a loading
            // placeholder shows instead of the table.
            if(items != null) {
                __builder.OpenElement(10, "table");
                __builder.AddMarkupContent(11, "<tr><th class=\"title\">Název</th>\n<th class=\"value\">Hodnota</th>\n<th class=\"unit\">Jednotka</th>\n<th></th></tr>");
                foreach(var item in items) {
                    switch(item.Key.TypeEnumValue) {
                        case ParameterType.Selection:
                            __builder.OpenElement(12, "tr");
                            __builder.OpenElement(13, "td");
                            __builder.AddAttribute(14, "class", "title");
                            __builder.AddContent(15, item.Key.Title);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(16, "\n");
                            __builder.OpenElement(17, "td");
                            __builder.AddAttribute(18, "class", "value");
                            __builder.OpenElement(19, "div");
                            __builder.AddAttribute(20, "class", "param-value-selection");
                            foreach(var v in parameterService.GetSelectionValues(item.Key)) {
                                // Joining the parameter UUID with the formatted choice key keeps
                                // ids apart when several selection parameters share a choice, so
                                // each label's for attribute points at its own checkbox.
                                string id = item.Key.UUID + "_" + v.Key.FormatAsClassname();
                                __builder.OpenElement(21, "input");
                                __builder.AddAttribute(22, "id", id);
                                __builder.AddAttribute(23, "type", "checkbox");
                                // A choice shows as checked when any stored value equals its key;
                                // each checked choice is one ParameterValue whose Value is that
                                // key.
                                __builder.AddAttribute(24, "checked", item.Value.Any(it => it.Value == v.Key));
                                __builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => setSelection(item.Key, item.Value, v.Key, e)));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(26, "\n");
                                __builder.OpenElement(27, "label");
                                __builder.AddAttribute(28, "for", id);
                                __builder.AddContent(29, v.Value);
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            __builder.CloseElement();
                            // The selection row has no unit, so an empty cell keeps the remove
                            // button in the last column.
                            __builder.AddMarkupContent(30, "\n<td></td>\n");
                            __builder.OpenElement(31, "td");
                            __builder.OpenElement(32, "button");
                            __builder.AddAttribute(33, "class", "remove-parameter btn float-right btn-sm");
                            // A null value tells removeItem to drop the whole parameter with all
                            // its checked choices.
                            __builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await removeItem(item.Key, null)));
                            __builder.OpenElement(35, "i");
                            __builder.AddAttribute(36, "class", IconPrefix + " " + IconPrefix + "-trash");
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.CloseElement();
                            break;
                        default:
                            // One row per value, so a non-selection parameter whose list is empty
                            // would show no row at all.
                            foreach(var v in item.Value) {
                                __builder.OpenElement(37, "tr");
                                __builder.OpenElement(38, "td");
                                __builder.AddAttribute(39, "class", "title");
                                __builder.AddContent(40, item.Key.Title);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(41, "\n");
                                __builder.OpenElement(42, "td");
                                __builder.AddAttribute(43, "class", "value");
                                __builder.OpenElement(44, "input");
                                __builder.AddAttribute(45, "type", "text");
                                __builder.AddAttribute(46, "value", v.Value);
                                __builder.AddAttribute(47, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e => await changeValue(v, e)));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(48, "\n");
                                __builder.OpenElement(49, "td");
                                __builder.AddContent(50, item.Key.Unit);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(51, "\n");
                                __builder.OpenElement(52, "td");
                                __builder.OpenElement(53, "button");
                                __builder.AddAttribute(54, "class", "remove-parameter btn float-right btn-sm");
                                // Passing the row's own value removes only that value; the
                                // parameter goes when its last value does.
                                __builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await removeItem(item.Key, v)));
                                __builder.OpenElement(56, "i");
                                __builder.AddAttribute(57, "class", IconPrefix + " " + IconPrefix + "-trash");
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            break;
                    }
                }
                __builder.CloseElement();
            } else {
                __builder.AddMarkupContent(58, "<div class=\"loading\">loading...</div>");
            }
            __builder.CloseElement();
        }

        protected override void OnInitialized() {
            base.OnInitialized();
            // parentContent has to be set first, because the next two calls and every new
            // ParameterValue take it or its UUID.
            parentContent = EditableContext.GetTarget<ContentBase>();
            items = parameterService.GetItems(parentContent, Field);
            parameters = parameterService.FiltrParameters(parentContent, null);
        }

        IEnumerable<Parameter> getAddParameters() {
            // Example: with parameters A (text) and B (selection) and B already in items, only A
            // is offered; with B absent, both are offered.
            return parameters.Where(it => it.TypeEnumValue != ParameterType.Selection || !items.Any(i => i.Key.UUID == it.UUID));
        }
        async Task removeItem(Parameter p, ParameterValue v) {
            if(v == null) {
                items.Remove(p);
            } else {
                // Only the row's value is taken out of the parameter's list.
                var list = items[p];
                list.Remove(v);
                // An empty list would keep the key but render no rows, so the key is dropped;
                // adding the parameter again then starts a fresh entry with one empty value.
                if(!list.Any()) items.Remove(p);
                list = null;
            }
            // The whole flattened list is passed each time, not just the changed value.
            await setValue(items.SelectMany(it => it.Value).ToList());
            await InvokeAsync(StateHasChanged);
        }
        async Task changeValue(ParameterValue v, ChangeEventArgs e) {
            // The ParameterValue is the same object held in items, so changing it here is enough
            // for the flattened list to carry the new text.
            v.Value = (string)e.Value;
            await setValue(items.SelectMany(it => it.Value).ToList());
            await InvokeAsync(StateHasChanged);
        }
        async Task setSelection(Parameter par, List<ParameterValue> values, string value, ChangeEventArgs e) {
            // Example: checking "red" adds one value "red" unless one is already there; unchecking
            // removes every value equal to "red", so duplicates cannot remain.
            if((bool) e.Value && !values.Any(it => it.Value == value)) values.Add(new ParameterValue() { ParentUUID = parentContent.UUID, ParameterUUID = par.UUID, Value = value });
            if(!(bool) e.Value) values.RemoveAll(it => it.Value == value);
            await setValue(items.SelectMany(it => it.Value).ToList());
            await InvokeAsync(StateHasChanged); 
        }
        async Task addParameter(ChangeEventArgs e) {
            // The option value is the parameter UUID, so the match is by UUID, not by object.
            var par = parameters.FirstOrDefault(it => it.UUID == (string) e.Value);
            if(par != null) {
                // This also matches by UUID, so the entry is found even when the key is a
                // different Parameter instance from the one in parameters.
                var v = items.Where(it => it.Key.UUID == par.UUID).Select(it => it.Value).FirstOrDefault();
                if(v != null) {
                    // A parameter already present only gets another empty value if it is not a
                    // selection, since a selection row already shows all its choices.
                    if(par.TypeEnumValue != ParameterType.Selection) v.Add(new ParameterValue() { ParentUUID = parentContent.UUID, ParameterUUID = par.UUID });
                } else {
                    // A new parameter starts with one empty value so its row shows up for typing;
                    // this is not saved until a later edit triggers setValue. A selection row shows
                    // its choices without one, so it starts with no value.
                    items.Add(par, par.TypeEnumValue == ParameterType.Selection ? new List<ParameterValue>() : new List<ParameterValue>() { new ParameterValue() { ParentUUID = parentContent.UUID, ParameterUUID = par.UUID } });
                    await InvokeAsync(StateHasChanged);
                }
            }
        }
        /// <summary>
        /// value has to be a List&lt;ParameterValue&gt;, as the flattened lists built by the
        /// handlers are, or the cast throws.
        /// </summary>
        protected override void setFieldValue(object value) {
            parameterService.SaveParameterValues(parentContent, (List<ParameterValue>) value, Field);
        }

        [Inject] ParameterService parameterService { get; set; } = null;

        /// <summary>
        /// Maps each parameter in the table to its values, in the order rows are rendered; for a
        /// selection parameter the list holds one value per checked choice.
        /// </summary>
        Dictionary<Parameter, List<ParameterValue>> items;
        ContentBase parentContent;
        /// <summary>
        /// Every parameter FiltrParameters returned; getAddParameters narrows it for the dropdown,
        /// and addParameter looks up the chosen UUID here.
        /// </summary>
        List<Parameter> parameters;
    }
}
