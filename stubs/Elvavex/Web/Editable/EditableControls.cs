// Stand-in for the Elvavex CMS framework: custom field editors (components, parameters, registration).
using System.Reflection;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Web.Services.Editable
{
    /// <summary>
    /// A field setup resolved from the services and applied with <c>WithEditor&lt;TEditor&gt;()</c>.
    /// </summary>
    public interface ISimpleEditor
    {
        void Init(EditableFieldInfo field);
    }

    /// <summary>
    /// The parameter a custom editor gets along with its field.
    /// </summary>
    public interface IControlParam
    {
    }

    public enum EditableControlRenderType
    {
        /// <summary>The component renders its whole field, label included.</summary>
        Inner,
        /// <summary>The component renders its whole field, label included.</summary>
        Editor,
        /// <summary>The component renders only the control; the field's label is put before it.</summary>
        Function
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EditableControlAttribute : Attribute
    {
        public string ControlType { get; set; }

        public EditableControlRenderType ControlRender { get; set; }

        /// <summary>
        /// The attribute's ControlType, or the class name when the class has none.
        /// </summary>
        internal static string GetControlType(Type component)
        {
            return component.GetCustomAttribute<EditableControlAttribute>()?.ControlType ?? component.Name;
        }
    }

    /// <summary>
    /// A registered custom editor; a field names it by <see cref="ControlType"/>.
    /// </summary>
    public interface ICustomEditableControl
    {
        string ControlType { get; }

        EditableControlRenderType ControlRender { get; }

        Type ComponentType { get; }
    }

    public class EditableControlService<TControl> : ICustomEditableControl where TControl : IComponent
    {
        public string ControlType => EditableControlAttribute.GetControlType(typeof(TControl));

        public EditableControlRenderType ControlRender =>
            typeof(TControl).GetCustomAttribute<EditableControlAttribute>()?.ControlRender ?? EditableControlRenderType.Function;

        public Type ComponentType => typeof(TControl);
    }
}

namespace Elvavex.Web.Models
{
    public class ControlParam<T> : IControlParam
    {
        public ControlParam(T param)
        {
            Param = param;
        }

        public T Param { get; }
    }
}

namespace Elvavex.Web.Models.Admin
{
    /// <summary>
    /// Puts an editor inside the standard field markup (title, description, group classes).
    /// </summary>
    public interface IEditableFieldControl
    {
        EditableFieldInfo Field { get; set; }

        IEditable Editable { get; set; }

        EditableContext EditableContext { get; set; }

        RenderFragment RenderField(Func<RenderFragment> editor);
    }

    public class EditableFieldControl : IEditableFieldControl
    {
        public EditableFieldInfo Field { get; set; }

        public IEditable Editable { get; set; }

        public EditableContext EditableContext { get; set; }

        public RenderFragment RenderField(Func<RenderFragment> editor)
        {
            return EditableService.RenderFieldFrame(Field, null, editor());
        }
    }
}

namespace Elvavex.Web.Components
{
    /// <summary>
    /// Base of custom field editors: the field, its target and context come as parameters; setValue
    /// writes the field on the target (unless the change is cancelled) and reports the change.
    /// </summary>
    public abstract class EditableContentComponentBase : ComponentBase
    {
        [Parameter] public object Target { get; set; }

        [Parameter] public EditableFieldInfo Field { get; set; }

        [Parameter] public IEditable Editable { get; set; }

        [Parameter] public EditableContext EditableContext { get; set; }

        [Parameter] public IControlParam ControlParam { get; set; }

        /// <summary>
        /// Called before a value is written; it may cancel the write.
        /// </summary>
        [Parameter] public Func<ValueChangeEventArgs<object>, Task> OnChange { get; set; }

        /// <summary>
        /// Called after a value was written.
        /// </summary>
        [Parameter] public Func<EditableFieldInfo, Task> AfterChange { get; set; }

        [Inject] protected EditableService editableService { get; set; }

        [Inject] protected ModalService modalService { get; set; }

        /// <summary>
        /// The CSS class prefix of the icons, e.g. "fas" gives "fas fas-trash".
        /// </summary>
        protected virtual string IconPrefix => "fas";

        /// <summary>
        /// The site of the edited item.
        /// </summary>
        protected Elvavex.Sites.Site site => new Elvavex.Sites.Site(EditableContext?.SiteName);

        protected T GetControlParam<T>() where T : IControlParam
        {
            return (T)ControlParam;
        }

        protected T getValue<T>()
        {
            return Field.GetValue<T>(Target);
        }

        protected async Task setValue(object value)
        {
            var e = new ValueChangeEventArgs<object>(value);
            if (OnChange != null) await OnChange(e);
            if (e.Cancel) return;
            setFieldValue(e.Value);
            if (AfterChange != null) await AfterChange(Field);
        }

        protected virtual void setFieldValue(object value)
        {
            Field.SetValue(Target, value);
        }
    }
}
