// Stand-in for the Elvavex CMS framework: the plain HTML editor of one field (inputs, selects, lookups).
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.Web.Components.Editable;

/// <summary>
/// Renders a field with the control of its editor type and writes changes on the context's target.
/// </summary>
internal class EditableFieldEditor : ComponentBase
{
    [Parameter] public EditableFieldInfo Field { get; set; }

    [Parameter] public EditableContext EditableContext { get; set; }

    [Parameter] public Func<ValueChangeEventArgs<object>, Task> OnChange { get; set; }

    [Parameter] public Func<EditableFieldInfo, Task> AfterChange { get; set; }

    [Parameter] public string ValidationMessage { get; set; }

    private string id = "ef_" + Guid.NewGuid().ToString("N")[..8];
    private string error;
    private string search;
    private LookupOptions lookup;
    private List<(string value, string text)> lookupItems = new();
    private string selectedText;

    private object target => EditableContext?.Target;

    private bool isMulti => Field.EditorKind == EditorKind.MultiLookup
        || (Field.EditorKind == EditorKind.Lookup && lookup?.LookupType == LookupType.CheckBoxes);

    protected override async Task OnParametersSetAsync()
    {
        lookup = null;
        if (Field.EditorKind is EditorKind.Lookup or EditorKind.MultiLookup)
        {
            lookup = Field.LookupOptionsFactory();
            if (string.IsNullOrEmpty(lookup.RepositoryName) && target is Elvavex.Contents.ContentBase content)
                lookup.RepositoryName = content.Repository;
            await loadLookup();
        }
    }

    private async Task loadLookup()
    {
        var data = await lookup.GetData(search);
        lookupItems = data.Cast<object>().Select(it => (lookup.GetValue(it), lookup.GetLookupText(it))).ToList();
        var current = Field.GetValue<object>(target);
        selectedText = isMulti || current == null ? null : await lookup.GetSelectedText(current);
    }

    private async Task change(object value)
    {
        error = null;
        try
        {
            var e = new ValueChangeEventArgs<object>(value);
            if (OnChange != null) await OnChange(e);
            if (e.Cancel) return;
            Field.SetValue(target, e.Value);
            if (AfterChange != null) await AfterChange(Field);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            error = ex.Message;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Field.EditorKind == EditorKind.Basic && Field.EditorType == EditFieldType.Hidden)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "hidden");
            builder.AddAttribute(2, "value", format(Field.GetValue<object>(target)));
            builder.CloseElement();
            return;
        }
        builder.AddContent(3, Elvavex.Web.Services.EditableService.RenderFieldFrame(Field, error ?? ValidationMessage, renderControl));
    }

    private void renderControl(RenderTreeBuilder builder)
    {
        var value = Field.GetValue<object>(target);
        switch (Field.EditorKind)
        {
            case EditorKind.Enum:
                renderSelect(builder, Enum.GetValues(Field.EnumType).Cast<Enum>().Select(it => (it.ToString(), enumTitle(it))),
                    value == null ? null : (value is string s ? Enum.Parse(Field.EnumType, s) : Enum.ToObject(Field.EnumType, value)).ToString(),
                    false, v => change(Enum.Parse(Field.EnumType, v)));
                return;
            case EditorKind.Lookup or EditorKind.MultiLookup:
                renderLookup(builder, value);
                return;
            case EditorKind.Image:
                renderInput(builder, "text", format(value));
                if (value is string path && !string.IsNullOrEmpty(path))
                {
                    builder.OpenElement(20, "img");
                    builder.AddAttribute(21, "class", "editable-image-preview");
                    builder.AddAttribute(22, "src", path);
                    builder.AddAttribute(23, "style", "max-width:200px;max-height:200px");
                    builder.CloseElement();
                }
                return;
        }

        switch (Field.EditorType)
        {
            case EditFieldType.Checkbox:
                builder.OpenElement(30, "input");
                builder.AddAttribute(31, "type", "checkbox");
                builder.AddAttribute(32, "id", id);
                builder.AddAttribute(33, "class", "form-check-input");
                builder.AddAttribute(34, "checked", value is true);
                builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(e.Value is bool b ? b : e.Value)));
                builder.CloseElement();
                break;
            case EditFieldType.Numbox or EditFieldType.Nummeric or EditFieldType.Integer:
                renderInput(builder, "number", format(value));
                break;
            case EditFieldType.Date:
                renderInput(builder, "date", value is DateTime date ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : format(value));
                break;
            case EditFieldType.DateAndTime:
                renderInput(builder, "datetime-local", value is DateTime time ? time.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture) : format(value));
                break;
            case EditFieldType.Html or EditFieldType.Rich or EditFieldType.RichEditorNoToolbar
                or EditFieldType.TextArea or EditFieldType.Textarea or EditFieldType.MultiLine:
                builder.OpenElement(40, "textarea");
                builder.AddAttribute(41, "id", id);
                builder.AddAttribute(42, "class", "form-control");
                builder.AddAttribute(43, "rows", Field.EditorType is EditFieldType.Html or EditFieldType.Rich ? "10" : "4");
                builder.AddAttribute(44, "value", format(value));
                builder.AddAttribute(45, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(e.Value)));
                builder.CloseElement();
                break;
            case EditFieldType.ReadOnlyte:
                renderInput(builder, "text", format(value), readOnly: true);
                break;
            case EditFieldType.Select or EditFieldType.ListForSelect when Field.SelectItems != null:
                renderSelect(builder, selectItems(null), format(value), true, v => change(v));
                break;
            case EditFieldType.Autocomplete:
                renderInput(builder, "text", format(value), list: id + "_list");
                builder.OpenElement(50, "datalist");
                builder.AddAttribute(51, "id", id + "_list");
                foreach (var item in selectItems(search))
                {
                    builder.OpenElement(52, "option");
                    builder.AddAttribute(53, "value", item.value);
                    builder.AddContent(54, item.text);
                    builder.CloseElement();
                }
                builder.CloseElement();
                break;
            default:
                renderInput(builder, "text", format(value));
                break;
        }
    }

    private IEnumerable<(string value, string text)> selectItems(string filter)
    {
        return (Field.SelectItems?.Invoke(target, Field, filter) ?? Enumerable.Empty<FieldSelectItem>())
            .Where(it => string.IsNullOrEmpty(filter) || (it.Title ?? "").Contains(filter, StringComparison.InvariantCultureIgnoreCase)
                || (it.Value ?? "").Contains(filter, StringComparison.InvariantCultureIgnoreCase))
            .Select(it => (it.Value, it.Title));
    }

    private void renderInput(RenderTreeBuilder builder, string type, string value, bool readOnly = false, string list = null)
    {
        builder.OpenElement(60, "input");
        builder.AddAttribute(61, "type", type);
        builder.AddAttribute(62, "id", id);
        builder.AddAttribute(63, "class", "form-control");
        builder.AddAttribute(64, "value", value);
        builder.AddAttribute(65, "readonly", readOnly);
        if (list != null)
        {
            builder.AddAttribute(66, "list", list);
            builder.AddAttribute(67, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => search = e.Value as string));
        }
        if (!readOnly)
            builder.AddAttribute(68, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(e.Value)));
        builder.CloseElement();
    }

    private void renderSelect(RenderTreeBuilder builder, IEnumerable<(string value, string text)> items, string selected, bool withEmpty, Func<string, Task> onSelect)
    {
        builder.OpenElement(70, "select");
        builder.AddAttribute(71, "id", id);
        builder.AddAttribute(72, "class", "form-control custom-select");
        builder.AddAttribute(73, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => onSelect(e.Value as string ?? "")));
        if (withEmpty)
        {
            builder.OpenElement(74, "option");
            builder.AddAttribute(75, "value", "");
            builder.AddAttribute(76, "selected", string.IsNullOrEmpty(selected));
            builder.AddContent(77, "");
            builder.CloseElement();
        }
        foreach (var item in items)
        {
            builder.OpenElement(78, "option");
            builder.AddAttribute(79, "value", item.value ?? "");
            builder.AddAttribute(80, "selected", (item.value ?? "") == (selected ?? ""));
            builder.AddContent(81, item.text);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void renderLookup(RenderTreeBuilder builder, object value)
    {
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", isMulti ? "custom-edit-multi-lookup" : "custom-edit-lookup");
        if (lookup.LookupType == LookupType.server)
        {
            builder.OpenElement(92, "input");
            builder.AddAttribute(93, "type", "search");
            builder.AddAttribute(94, "class", "form-control lookup-search");
            builder.AddAttribute(95, "placeholder", "Hledat…");
            builder.AddAttribute(96, "value", search);
            builder.AddAttribute(97, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, async e =>
            {
                search = e.Value as string;
                await loadLookup();
            }));
            builder.CloseElement();
        }

        if (isMulti)
        {
            var checkedValues = multiValues(value);
            var index = 0;
            foreach (var item in lookupItems)
            {
                var itemId = id + "_" + index++;
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "form-check");
                builder.OpenElement(102, "input");
                builder.AddAttribute(103, "type", "checkbox");
                builder.AddAttribute(104, "class", "form-check-input");
                builder.AddAttribute(105, "id", itemId);
                builder.AddAttribute(106, "checked", checkedValues.Contains(item.value));
                builder.AddAttribute(107, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => toggle(item.value, e.Value is true)));
                builder.CloseElement();
                builder.OpenElement(108, "label");
                builder.AddAttribute(109, "class", "form-check-label");
                builder.AddAttribute(110, "for", itemId);
                builder.AddContent(111, item.text);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            var current = value?.ToString();
            var items = lookupItems.ToList();
            if (!string.IsNullOrEmpty(current) && !items.Any(it => it.value == current))
                items.Insert(0, (current, selectedText ?? current));
            renderSelect(builder, items, current, lookup.AllowNull || string.IsNullOrEmpty(current),
                v => change(string.IsNullOrEmpty(v) && lookup.AllowNull ? null : v));
        }
        builder.CloseElement();
    }

    private List<string> multiValues(object value)
    {
        return value switch
        {
            null => new List<string>(),
            string text => text.Split(LookupOptions.MultiCheckSeparator, StringSplitOptions.RemoveEmptyEntries).ToList(),
            IEnumerable items => items.Cast<object>().Select(it => it?.ToString()).ToList(),
            _ => new List<string> { value.ToString() }
        };
    }

    /// <summary>
    /// Checks or unchecks one value; the checked values keep the lookup's order and become the field's
    /// value through MultiValueConverter, else as separated text for a text field.
    /// </summary>
    private Task toggle(string itemValue, bool isChecked)
    {
        var values = multiValues(Field.GetValue<object>(target));
        values.Remove(itemValue);
        if (isChecked) values.Add(itemValue);
        var ordered = lookupItems.Select(it => it.value).Where(values.Contains)
            .Concat(values.Where(it => !lookupItems.Any(i => i.value == it))).ToArray();

        object result;
        if (lookup.MultiValueConverter != null)
            result = lookup.MultiValueConverter(ordered);
        else if (Field.Property.PropertyType == typeof(string))
            result = ordered.Length > 0
                ? LookupOptions.MultiCheckSeparator + string.Join(LookupOptions.MultiCheckSeparator, ordered) + LookupOptions.MultiCheckSeparator
                : (lookup.AllowNull ? null : "");
        else
            result = ordered;
        return change(result);
    }

    private static string format(object value)
    {
        return value switch
        {
            null => null,
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
    }

    private static string enumTitle(Enum value)
    {
        return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
