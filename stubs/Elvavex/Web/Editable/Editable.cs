// Stand-in for the Elvavex CMS framework: editables, the field descriptions of the admin edit dialogs.
using System.Linq.Expressions;
using Elvavex.Persistency;

namespace Elvavex.Web.Models;

/// <summary>
/// Describes how an item is edited: its fields, dialog options and events.
/// </summary>
public interface IEditable
{
    IEnumerable<EditableFieldInfo> GetFields(EditableContext context);

    EditableOptions GetOptions(EditableContext context);

    /// <summary>
    /// The item a create dialog edits; may keep the context's target or make a new one.
    /// </summary>
    object CreateNew(EditableContext context);

    Task OnEvent(EditableEventArgs e);
}

public interface IEditable<T> : IEditable
{
}

public abstract class EditableBase<T> : IEditable<T>
{
    public abstract IEnumerable<EditableFieldInfo> GetFields(EditableContext context);

    public virtual EditableOptions GetOptions(EditableContext context)
    {
        return new EditableOptions { EditTitle = typeof(T).Name };
    }

    public virtual object CreateNew(EditableContext context)
    {
        return context.Target is T target ? target : Activator.CreateInstance<T>();
    }

    public virtual Task OnEvent(EditableEventArgs e)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// A field of the edited type, e.g. <c>this.Field(it => it.Title)</c>.
    /// </summary>
    public EditableFieldInfo Field(Expression<Func<T, object>> property)
    {
        return EditableFieldInfo.FromExpression(property);
    }

    /// <summary>
    /// A field of a type the target may also be (a base class or an interface), e.g.
    /// <c>this.Field&lt;IModuleContentConfig&gt;(it => it.PageSize)</c>.
    /// </summary>
    public EditableFieldInfo Field<TTarget>(Expression<Func<TTarget, object>> property)
    {
        return EditableFieldInfo.FromExpression(property);
    }
}

public abstract class ContentEditable<T> : EditableBase<T> where T : Elvavex.Contents.ContentBase
{
}

public static class EditableHelpers
{
    /// <summary>
    /// A field of a content type, optionally placed in a group.
    /// </summary>
    public static EditableFieldInfo ContentField<T>(this ContentEditable<T> editable, Expression<Func<T, object>> property, string group = null)
        where T : Elvavex.Contents.ContentBase
    {
        var field = EditableFieldInfo.FromExpression(property);
        return group == null ? field : field.WithGroup(group);
    }
}

/// <summary>
/// What is being edited: the target item, the module it belongs to, its site, and whether it is new.
/// </summary>
public class EditableContext
{
    private readonly string siteName;

    public EditableContext(object target, string moduleKey, bool? forCreate = null, string siteName = null)
    {
        Target = target;
        ModuleKey = moduleKey;
        ForCreate = forCreate ?? false;
        this.siteName = siteName;
    }

    public object Target { get; }

    public string ModuleKey { get; }

    public bool ForCreate { get; }

    /// <summary>
    /// The site given to the constructor, else the target's own site, else the site of the current
    /// request.
    /// </summary>
    public string SiteName => siteName
        ?? (Target as ISitePersistable)?.SiteName
        ?? Environment.GetService<Elvavex.Web.Services.FrontRequestInfoService>(required: false)?.Site?.FullName;

    public T GetTarget<T>()
    {
        return Target is T target ? target : default;
    }
}

public class EditableOptions
{
    public string EditTitle { get; set; }

    public string EditDescription { get; set; }

    public Func<EditableContext, string> OnGetDeleteConfirm { get; set; }

    /// <summary>
    /// Whether a new item may be created in a dialog.
    /// </summary>
    public bool AllowPopupCreate { get; set; } = true;

    /// <summary>
    /// Whether an existing item may be edited in a dialog.
    /// </summary>
    public bool AllowPopupEdit { get; set; } = true;

    /// <summary>
    /// Whether each change of an existing item is saved at once, not only on OK.
    /// </summary>
    public bool AllowAutosave { get; set; }

    public string GetDeleteConfirm(EditableContext context)
    {
        return OnGetDeleteConfirm?.Invoke(context) ?? "Opravdu chcete odstranit položku?";
    }
}

public enum EditState
{
    Deleted
}

public class EditableEventArgs
{
    public EditableEventArgs(EditState editState, EditableContext context)
    {
        EditState = editState;
        Context = context;
    }

    public EditState EditState { get; }

    public EditableContext Context { get; }
}

/// <summary>
/// A value change from a field editor; setting Cancel keeps the value from being written.
/// </summary>
public class ValueChangeEventArgs<T>
{
    public ValueChangeEventArgs(T value)
    {
        Value = value;
    }

    public T Value { get; set; }

    public bool Cancel { get; set; }
}

/// <summary>
/// The editor a field is shown with. Several names are kept for the same control, as callers use them.
/// </summary>
public enum EditFieldType
{
    Text,
    String,
    SingleLineText,
    Line,
    Textbox,
    ListForSelect,
    Select,
    Autocomplete,
    Numbox,
    Nummeric,
    Integer,
    Checkbox,
    Date,
    DateAndTime,
    Html,
    Rich,
    RichEditorNoToolbar,
    TextArea,
    Textarea,
    MultiLine,
    Hidden,
    ReadOnlyte,
    File
}

public class FieldSelectItem
{
    public string Title { get; set; }

    public string Value { get; set; }
}
