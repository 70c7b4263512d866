// Stand-in for the Elvavex CMS framework: the component that shows the open dialogs and messages of ModalService.
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.Web.Components;

/// <summary>
/// Put once in the (interactive) layout: renders the messages and the open dialogs of the circuit's
/// <see cref="ModalService"/>, each dialog over the one opened before it.
/// </summary>
public class ModalHost : ComponentBase, IDisposable
{
    [Inject] private ModalService modalService { get; set; }

    [Inject] private EditableService editableService { get; set; }

    protected override void OnInitialized()
    {
        modalService.Changed += changed;
    }

    private void changed() => _ = InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        modalService.Changed -= changed;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "elvavex-modal-host");

        foreach (var message in modalService.Messages)
        {
            builder.OpenElement(2, "div");
            builder.SetKey(message);
            builder.AddAttribute(3, "class", "alert alert-" + (message.Level == MessageLevel.Failure ? "danger" : "info") + " elvavex-message");
            builder.AddAttribute(4, "role", "alert");
            builder.AddContent(5, message.Text);
            if (message.Details != null)
            {
                builder.OpenElement(6, "pre");
                builder.AddContent(7, message.Details);
                builder.CloseElement();
            }
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "close");
            builder.AddAttribute(11, "title", "Zavřít");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => modalService.Dismiss(message)));
            builder.AddContent(13, "×");
            builder.CloseElement();
            builder.CloseElement();
        }

        var level = 0;
        foreach (var dialog in modalService.Dialogs)
        {
            builder.OpenRegion(20);
            renderDialog(builder, dialog, level++);
            builder.CloseRegion();
        }
        builder.CloseElement();
    }

    private void renderDialog(RenderTreeBuilder builder, ModalDialog dialog, int level)
    {
        builder.OpenElement(0, "div");
        builder.SetKey(dialog);
        builder.AddAttribute(1, "class", "elvavex-modal elvavex-modal-" + dialog.Kind.ToString().ToLowerInvariant());
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal-backdrop show");
        builder.AddAttribute(4, "style", $"z-index:{1040 + 2 * level}");
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "modal d-block");
        builder.AddAttribute(7, "role", "dialog");
        builder.AddAttribute(8, "style", $"z-index:{1041 + 2 * level}");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", dialog.Kind == ModalDialogKind.Editable ? "modal-dialog modal-lg" : "modal-dialog");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "modal-content");

        if (!string.IsNullOrEmpty(dialog.Title))
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "modal-header");
            builder.OpenElement(15, "h5");
            builder.AddAttribute(16, "class", "modal-title");
            builder.AddContent(17, dialog.Title);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "modal-body");
        if (!string.IsNullOrEmpty(dialog.Text))
        {
            builder.OpenElement(20, "p");
            builder.AddContent(21, dialog.Text);
            builder.CloseElement();
        }
        switch (dialog.Kind)
        {
            case ModalDialogKind.Input:
                builder.OpenElement(22, "label");
                builder.AddAttribute(23, "class", "form-label");
                builder.AddContent(24, dialog.Label);
                builder.OpenElement(25, "input");
                builder.AddAttribute(26, "type", "text");
                builder.AddAttribute(27, "class", "form-control");
                builder.AddAttribute(28, "value", dialog.InputValue);
                builder.AddAttribute(29, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => dialog.InputValue = e.Value as string));
                builder.CloseElement();
                builder.CloseElement();
                break;
            case ModalDialogKind.Progress:
                builder.OpenElement(30, "progress");
                builder.AddAttribute(31, "class", "w-100");
                if (dialog.Progress.Maximum >= 0 || dialog.Progress.Finished)
                {
                    builder.AddAttribute(32, "max", Math.Max(dialog.Progress.Maximum, 1));
                    builder.AddAttribute(33, "value", dialog.Progress.Finished ? Math.Max(dialog.Progress.Maximum, 1) : dialog.Progress.Value);
                }
                builder.CloseElement();
                break;
            case ModalDialogKind.Editable:
                renderFields(builder, dialog);
                break;
        }
        if (!string.IsNullOrEmpty(dialog.Error))
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "alert alert-danger mt-2");
            builder.AddContent(42, dialog.Error);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (dialog.Buttons.Count > 0)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "modal-footer");
            foreach (var (text, button) in dialog.Buttons)
            {
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "type", "button");
                builder.AddAttribute(54, "class", button == ModalButtonType.Cancel ? "btn btn-secondary" : "btn btn-primary");
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => modalService.PressAsync(dialog, button)));
                builder.AddContent(56, text);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The editable's fields, the ungrouped first, then each group in a fieldset.
    /// </summary>
    private void renderFields(RenderTreeBuilder builder, ModalDialog dialog)
    {
        List<EditableFieldInfo> fields;
        try
        {
            fields = dialog.Editable.GetFields(dialog.Context).ToList();
        }
        catch (Exception ex)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert alert-danger");
            builder.AddContent(2, ex.Message);
            builder.CloseElement();
            return;
        }

        foreach (var group in fields.GroupBy(it => it.Group ?? "").OrderBy(it => it.Key == "" ? 0 : 1))
        {
            builder.OpenElement(3, "fieldset");
            builder.SetKey("group:" + group.Key);
            builder.AddAttribute(4, "class", "editable-group");
            if (group.Key != "")
            {
                builder.OpenElement(5, "legend");
                builder.AddContent(6, group.Key);
                builder.CloseElement();
            }
            foreach (var field in group)
            {
                builder.OpenElement(7, "div");
                builder.SetKey("field:" + field.Name);
                builder.AddContent(8, editableService.RenderFieldEditor(field, dialog.Editable, dialog.Context, null,
                    f => modalService.FieldChangedAsync(dialog, f), dialog.Errors.GetValueOrDefault(field.Name)));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
