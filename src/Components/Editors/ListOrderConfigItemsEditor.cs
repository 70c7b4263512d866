/*
 * Edits a module config's sort order as rows of a sortable property of the config's content type
 * plus an ascending checkbox. On each parameter update it finds the config, derives the content
 * type from its base-type chain, lists that type's sortable property names, and copies the stored
 * order list into local rows. Rendering goes through a field control service that wraps
 * RenderEditor. Every change, add or remove edits the local rows in place and then save writes a
 * fresh copy back through setValue and re-renders.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Elvavex.Web.Components;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Configs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.WebModules.Components.Editors;

/// <summary>
/// Editor of a config's sort order (ListOrderConfigItems): rows of a property of the config's
/// content type and an ascending flag, with add and remove. Every change writes the whole list back.
/// </summary>
[EditableControl(ControlType = "ListOrderConfigItems", ControlRender = EditableControlRenderType.Inner)]
public class ListOrderConfigItemsEditor : EditableContentComponentBase
{
    /// <summary>
    /// Working rows: the handlers change these objects directly, and save copies them out.
    /// </summary>
    private ListOrderConfigItems orders = new ListOrderConfigItems();
    /// <summary>
    /// Names offered in every row's select; empty when no content type is found.
    /// </summary>
    private string[] properties = new string[0];
    private IEditableFieldControl fieldControl = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The field control is only set in OnParametersSetAsync, so nothing renders before the
        // first parameter pass.
        if (fieldControl != null)
        {
            __builder.AddContent(0, fieldControl.RenderField(() => RenderEditor()));
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // The control parameter's config comes first and Target is the fallback; if neither gives
        // a config, the content type is null and no properties are offered.
        var config = GetControlParam<ListOrderConfigItemEditParam>()?.ModuleContentConfig ?? Target as IModuleContentConfig;
        properties = getSortableProperties(getContentType(config));

        // Rows are copies, so the edited config changes only through setValue.
        orders = new ListOrderConfigItems();
        orders.AddRange((getValue<ListOrderConfigItems>() ?? new ListOrderConfigItems())
            .Select(it => new ListOrderConfigItem() { Property = it.Property, Ascending = it.Ascending }));

        // The same field control is kept across parameter updates; only its field, editable and
        // context are reassigned each time.
        fieldControl ??= Environment.GetService<IEditableFieldControl>()!;
        fieldControl.Field = Field;
        fieldControl.Editable = Editable;
        fieldControl.EditableContext = EditableContext;
    }

    /// <summary>
    /// The content type is the T of the ContentConfigBase&lt;T&gt; the config derives from.
    /// </summary>
    private static Type? getContentType(IModuleContentConfig? config)
    {
        // The chain is walked from the runtime type upward and the first match wins; for a config
        // deriving from ContentConfigBase<Article> through any number of classes, the result is
        // Article.
        for (var t = config?.GetType(); t != null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ContentConfigBase<>))
                return t.GetGenericArguments()[0];
        }
        return null;
    }

    /// <summary>
    /// Public stored properties of simple types (strings, numbers, dates, enums, flags), the ones a
    /// query can sort by.
    /// </summary>
    private static string[] getSortableProperties(Type? contentType)
    {
        // A config with no ContentConfigBase<> ancestor gives no sortable properties.
        if (contentType == null) return new string[0];
        // Only readable and writable, non-indexed, mapped properties of string or value type pass,
        // with int? reduced to int. Distinct drops duplicate names, such as a property hidden with
        // new, which reflection returns once per declaring class.
        return contentType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(it => it.CanRead && it.CanWrite && it.GetIndexParameters().Length == 0)
            .Where(it => !it.IsDefined(typeof(NotMappedAttribute), true))
            .Where(it => it.PropertyType == typeof(string) || (Nullable.GetUnderlyingType(it.PropertyType) ?? it.PropertyType).IsValueType)
            .Select(it => it.Name)
            .Distinct()
            .OrderBy(it => it)
            .ToArray();
    }

    private async Task save()
    {
        // A new list each time, so a change check on the edited value sees the difference.
        var value = new ListOrderConfigItems();
        value.AddRange(orders.Select(it => new ListOrderConfigItem() { Property = it.Property, Ascending = it.Ascending }));
        // A new list is stored each time, so the edited value never shares row objects with the
        // editor.
        await setValue(value);
        // InvokeAsync puts the re-render on the renderer's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    private Task addOrder()
    {
        // A new row has no property yet and shows the empty option; it is stored at once with a
        // null property.
        orders.Add(new ListOrderConfigItem() { Property = null, Ascending = true });
        return save();
    }

    private Task removeOrder(ListOrderConfigItem order)
    {
        // The row object comes from the clicked button's closure, not from an index.
        orders.Remove(order);
        return save();
    }

    public RenderFragment RenderEditor() => (RenderTreeBuilder __builder2) =>
    {
        __builder2.OpenElement(1, "div");
        __builder2.AddAttribute(2, "class", "custom-control custom-list-orders");

        // Each row's handlers close over that row's own order object.
        foreach (var order in orders)
        {
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "list-order input-group mb-1");

            __builder2.OpenElement(5, "select");
            __builder2.AddAttribute(6, "class", "custom-select");
            // A null property selects the empty first option.
            __builder2.AddAttribute(7, "value", order.Property ?? "");
            __builder2.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                // Picking the empty option stores null rather than an empty string.
                order.Property = string.IsNullOrEmpty((string?)e.Value) ? null : (string?)e.Value;
                return save();
            }));
            __builder2.OpenElement(9, "option");
            __builder2.AddAttribute(10, "value", "");
            __builder2.CloseElement();
            // A stored property the content type no longer has is still offered, so it stays
            // visible until changed.
            foreach (var property in (string.IsNullOrEmpty(order.Property) || properties.Contains(order.Property) ? properties : properties.Prepend(order.Property)))
            {
                __builder2.OpenElement(11, "option");
                __builder2.AddAttribute(12, "value", property);
                __builder2.AddContent(13, property);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();

            __builder2.OpenElement(15, "label");
            __builder2.AddAttribute(16, "class", "list-order-ascending");
            __builder2.OpenElement(17, "input");
            __builder2.AddAttribute(18, "type", "checkbox");
            __builder2.AddAttribute(19, "checked", order.Ascending);
            __builder2.AddAttribute(20, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                // The event value is normally a bool; otherwise its text is parsed, so "true"
                // gives true, while null or unparsable text gives false.
                order.Ascending = e.Value is bool b ? b : bool.TryParse(e.Value?.ToString(), out var p) && p;
                return save();
            }));
            __builder2.CloseElement();
            __builder2.AddContent(21, " Ascending");
            __builder2.CloseElement();

            __builder2.OpenElement(22, "button");
            __builder2.AddAttribute(23, "type", "button");
            __builder2.AddAttribute(24, "title", "Remove order");
            __builder2.AddAttribute(25, "class", "btn btn-secondary");
            __builder2.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => removeOrder(order)));
            __builder2.AddMarkupContent(27, "<i class=\"fas fa-trash mr-2\"></i>");
            __builder2.CloseElement();

            __builder2.CloseElement();
        }

        __builder2.OpenElement(28, "div");
        __builder2.OpenElement(29, "button");
        __builder2.AddAttribute(30, "type", "button");
        __builder2.AddAttribute(31, "title", "Add order");
        __builder2.AddAttribute(32, "class", "btn btn-secondary");
        // Adding saves immediately, so the empty row is persisted before a property is chosen.
        __builder2.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, addOrder));
        __builder2.AddMarkupContent(34, "<i class=\"fas fa-plus-circle\"></i>");
        __builder2.CloseElement();
        __builder2.CloseElement();

        __builder2.CloseElement();
    };
}
