// Stand-in for the Elvavex CMS framework: one edited field, its editor settings, validation and value access.
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Services.Editable;

namespace Elvavex.Web.Models;

/// <summary>
/// The kind of control a field gets; set by the With…Editor methods, the last one wins.
/// </summary>
internal enum EditorKind
{
    Basic,
    Enum,
    Lookup,
    MultiLookup,
    Image,
    Custom
}

public class EditableFieldInfo
{
    private List<(Func<EditableFieldInfo, object, object, bool> isValid, string message)> validations = new();

    internal EditableFieldInfo(PropertyInfo property)
    {
        Property = property;
        Name = property.Name;
        Title = property.Name;
        EditorType = defaultEditor(property.PropertyType);
        if (underlying(property.PropertyType).IsEnum)
        {
            EditorKind = EditorKind.Enum;
            EnumType = underlying(property.PropertyType);
        }
    }

    internal static EditableFieldInfo FromExpression<T>(Expression<Func<T, object>> expression)
    {
        var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
        if (body is not MemberExpression member || member.Member is not PropertyInfo property)
            throw new ArgumentException($"'{expression}' does not name a property.", nameof(expression));
        return new EditableFieldInfo(property);
    }

    internal PropertyInfo Property { get; }

    public string Name { get; }

    internal string Title { get; private set; }

    internal string Description { get; private set; }

    internal string Group { get; private set; }

    internal EditFieldType EditorType { get; private set; }

    internal EditorKind EditorKind { get; private set; } = EditorKind.Basic;

    internal Type EnumType { get; private set; }

    internal Func<LookupOptions> LookupOptionsFactory { get; private set; }

    internal string CustomEditorName { get; private set; }

    internal Type CustomEditorType { get; private set; }

    internal IControlParam ControlParam { get; private set; }

    internal Func<object, EditableFieldInfo, string, IEnumerable<FieldSelectItem>> SelectItems { get; private set; }

    public EditableFieldInfo WithTitle(string title, string description = null)
    {
        Title = title;
        if (description != null) Description = description;
        return this;
    }

    public EditableFieldInfo WithGroup(string group)
    {
        Group = group;
        return this;
    }

    public EditableFieldInfo WithEditor(EditFieldType editorType)
    {
        EditorType = editorType;
        EditorKind = EditorKind.Basic;
        return this;
    }

    /// <summary>
    /// Lets a registered <see cref="ISimpleEditor"/> (resolved from the services) set the field up.
    /// </summary>
    public EditableFieldInfo WithEditor<TEditor>() where TEditor : ISimpleEditor
    {
        Environment.GetService<TEditor>().Init(this);
        return this;
    }

    public EditableFieldInfo WithEnumEditor<TEnum>() where TEnum : struct, Enum
    {
        EnumType = typeof(TEnum);
        EditorKind = EditorKind.Enum;
        return this;
    }

    public EditableFieldInfo WithLookupEditor(Func<LookupOptions> options)
    {
        LookupOptionsFactory = options;
        EditorKind = EditorKind.Lookup;
        return this;
    }

    /// <summary>
    /// A lookup over the contents of type <typeparamref name="TEntity"/> in the target's repository.
    /// </summary>
    public EditableFieldInfo WithLookupEditor<TEntity>(Func<ContentLookupOptions<TEntity>, ContentLookupOptions<TEntity>> configure)
        where TEntity : Elvavex.Contents.ContentBase
    {
        return WithLookupEditor(() => configure(new ContentLookupOptions<TEntity>()));
    }

    public EditableFieldInfo WithMultiLookupEditor(Func<LookupOptions> options)
    {
        LookupOptionsFactory = options;
        EditorKind = EditorKind.MultiLookup;
        return this;
    }

    public EditableFieldInfo WithCustomEditor(string controlType, IControlParam param = null)
    {
        CustomEditorName = controlType;
        CustomEditorType = null;
        ControlParam = param;
        EditorKind = EditorKind.Custom;
        return this;
    }

    /// <summary>
    /// A custom editor component; its control type name comes from its <see cref="EditableControlAttribute"/>.
    /// </summary>
    public EditableFieldInfo WithCustomEditor<TControl>(IControlParam param = null)
        where TControl : Microsoft.AspNetCore.Components.IComponent
    {
        WithCustomEditor(EditableControlAttribute.GetControlType(typeof(TControl)), param);
        CustomEditorType = typeof(TControl);
        return this;
    }

    public EditableFieldInfo WithImageEditor()
    {
        EditorKind = EditorKind.Image;
        return this;
    }

    /// <summary>
    /// Items of a select or autocomplete: (target, field, typed filter) → items.
    /// </summary>
    public EditableFieldInfo WithSelectItems(Func<object, EditableFieldInfo, string, IEnumerable<FieldSelectItem>> items)
    {
        SelectItems = items;
        return this;
    }

    /// <summary>
    /// Adds a check (field, value, target) → valid; the message is shown and saving blocked when it fails.
    /// </summary>
    public EditableFieldInfo WithValidation(Func<EditableFieldInfo, object, object, bool> isValid, string message)
    {
        validations.Add((isValid, message));
        return this;
    }

    public EditableFieldInfo WithNotNull(string message)
    {
        return WithValidation((field, value, target) => value != null && !(value is string s && string.IsNullOrWhiteSpace(s)), message);
    }

    /// <summary>
    /// Shows the field as a column of the admin list, at the given position.
    /// </summary>
    public EditableFieldInfo WithGrid(int order, bool sortable = true)
    {
        return this;
    }

    public EditableFieldInfo WithGrid<T>(int order, Func<T, object> dataProvider, bool sortable = true)
    {
        return this;
    }

    public EditableFieldInfo Clone()
    {
        var clone = (EditableFieldInfo)MemberwiseClone();
        clone.validations = new(validations);
        return clone;
    }

    /// <summary>
    /// The first failing validation message for the target's current value, or null.
    /// </summary>
    internal string Validate(object target)
    {
        var value = GetValue<object>(target);
        return validations.Where(it => !it.isValid(this, value, target)).Select(it => it.message).FirstOrDefault();
    }

    public T GetValue<T>(object target)
    {
        if (target == null || !Property.DeclaringType.IsInstanceOfType(target)) return default;
        var value = Property.GetValue(target);
        return value is T typed ? typed : (T)ConvertValue(value, typeof(T));
    }

    /// <summary>
    /// Writes the value, converted to the property's type (text from inputs becomes numbers, dates, enums…).
    /// </summary>
    public void SetValue(object target, object value)
    {
        Property.SetValue(target, ConvertValue(value, Property.PropertyType));
    }

    internal static object ConvertValue(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value)) return value;
        var target = underlying(type);
        var text = value as string;
        if (text != null && string.IsNullOrEmpty(text) && target != typeof(string))
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        if (target.IsEnum)
            return text != null ? Enum.Parse(target, text, true) : Enum.ToObject(target, value);
        if (value is Enum && target != typeof(string))
            return System.Convert.ChangeType(System.Convert.ToInt64(value), target, CultureInfo.InvariantCulture);
        if (target == typeof(DateTime) && text != null)
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        if (target == typeof(bool) && text != null)
            return text == "on" || bool.Parse(text);
        if (target.IsArray && value is IEnumerable items && value is not string)
        {
            var list = items.Cast<object>().Select(it => ConvertValue(it, target.GetElementType())).ToArray();
            var array = Array.CreateInstance(target.GetElementType(), list.Length);
            Array.Copy(list, array, list.Length);
            return array;
        }
        if (value is IConvertible)
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        throw new InvalidCastException($"Cannot convert '{value}' to {type.Name}.");
    }

    private static Type underlying(Type type) => Nullable.GetUnderlyingType(type) ?? type;

    private static EditFieldType defaultEditor(Type type)
    {
        type = underlying(type);
        if (type == typeof(bool)) return EditFieldType.Checkbox;
        if (type == typeof(DateTime)) return EditFieldType.DateAndTime;
        if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(decimal) || type == typeof(double) || type == typeof(float))
            return EditFieldType.Numbox;
        if (type == typeof(string) || type.IsEnum) return EditFieldType.Text;
        return EditFieldType.ReadOnlyte;
    }
}
