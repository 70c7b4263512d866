// Stand-in for the Elvavex CMS framework: finds the editable of an item, renders its fields, reads labels.
using System.Reflection;
using System.Text.Json;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Services;

public class EditableService
{
    private readonly IServiceProvider services;
    private readonly IEnumerable<ICustomEditableControl> controls;

    public EditableService(IServiceProvider services, IEnumerable<ICustomEditableControl> controls)
    {
        this.services = services;
        this.controls = controls;
    }

    /// <summary>
    /// The registered IEditable&lt;T&gt; of the item's type or of its nearest base type; null when none.
    /// </summary>
    public IEditable GetEditable(object item)
    {
        for (var type = item?.GetType(); type != null; type = type.BaseType)
        {
            if (services.GetService(typeof(IEditable<>).MakeGenericType(type)) is IEditable editable)
                return editable;
        }
        return null;
    }

    /// <summary>
    /// The text stored for the label in the site's labels.json ({ "group": { "key": "text" } } in the
    /// site's data folder), or <paramref name="defaultText"/> when none is stored.
    /// </summary>
    public string LabelValue(string key, string defaultText, string siteName, string group)
    {
        var path = Path.Combine(Environment.Current.DataFolder, siteName ?? "", "labels.json");
        if (!File.Exists(path)) return defaultText;
        var labels = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
        return labels != null && labels.TryGetValue(group ?? "", out var texts) && texts.TryGetValue(key, out var text) && text != null
            ? text
            : defaultText;
    }

    /// <summary>
    /// The editor of one field: a plain HTML control for the field's editor type, or the custom editor
    /// component whose ControlType the field names. <paramref name="onChange"/> runs before a new value
    /// is written and may cancel it; <paramref name="afterChange"/> runs after it was written.
    /// </summary>
    public RenderFragment RenderFieldEditor(EditableFieldInfo field, IEditable editable, EditableContext context,
        Func<ValueChangeEventArgs<object>, Task> onChange = null, Func<EditableFieldInfo, Task> afterChange = null,
        string validationMessage = null)
    {
        if (field.EditorKind != EditorKind.Custom)
        {
            return builder =>
            {
                builder.OpenComponent<EditableFieldEditor>(0);
                builder.AddComponentParameter(1, nameof(EditableFieldEditor.Field), field);
                builder.AddComponentParameter(2, nameof(EditableFieldEditor.EditableContext), context);
                builder.AddComponentParameter(3, nameof(EditableFieldEditor.OnChange), onChange);
                builder.AddComponentParameter(4, nameof(EditableFieldEditor.AfterChange), afterChange);
                builder.AddComponentParameter(5, nameof(EditableFieldEditor.ValidationMessage), validationMessage);
                builder.CloseComponent();
            };
        }

        var registered = controls.FirstOrDefault(it => it.ControlType == field.CustomEditorName);
        var componentType = registered?.ComponentType ?? field.CustomEditorType;
        if (componentType == null)
            return RenderFieldFrame(field, validationMessage, builder => builder.AddContent(0, $"Editor '{field.CustomEditorName}' is not registered."));

        var renderType = registered?.ControlRender
            ?? componentType.GetCustomAttribute<EditableControlAttribute>()?.ControlRender
            ?? EditableControlRenderType.Function;

        RenderFragment component = builder =>
        {
            builder.OpenComponent(0, componentType);
            builder.AddComponentParameter(1, "Field", field);
            builder.AddComponentParameter(2, "Editable", editable);
            builder.AddComponentParameter(3, "EditableContext", context);
            builder.AddComponentParameter(4, "ControlParam", field.ControlParam);
            builder.AddComponentParameter(5, "Target", context?.Target);
            builder.AddComponentParameter(6, "OnChange", onChange);
            builder.AddComponentParameter(7, "AfterChange", afterChange);
            builder.CloseComponent();
        };
        if (renderType == EditableControlRenderType.Function)
            return RenderFieldFrame(field, validationMessage, component);
        return builder =>
        {
            builder.AddContent(0, component);
            if (!string.IsNullOrEmpty(validationMessage))
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "invalid-feedback d-block");
                builder.AddContent(3, validationMessage);
                builder.CloseElement();
            }
        };
    }

    /// <summary>
    /// The markup around a field's control: label (title), the control, description and validation message.
    /// </summary>
    internal static RenderFragment RenderFieldFrame(EditableFieldInfo field, string validationMessage, RenderFragment control)
    {
        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"editable-field editable-field-{field.Name.ToLowerInvariant()} editable-field-type-{(field.EditorKind == EditorKind.Basic ? field.EditorType.ToString() : field.EditorKind.ToString())}");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-group");
            builder.OpenElement(4, "label");
            builder.AddContent(5, field.Title);
            builder.CloseElement();
            builder.AddContent(6, control);
            if (!string.IsNullOrEmpty(field.Description))
            {
                builder.OpenElement(7, "small");
                builder.AddAttribute(8, "class", "form-text text-muted");
                builder.AddContent(9, field.Description);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(validationMessage))
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "invalid-feedback d-block");
                builder.AddContent(12, validationMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        };
    }
}
