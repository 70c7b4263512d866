// Stand-in for the Elvavex CMS framework: the open admin dialogs (confirm, input, progress, editable) and messages.
using Elvavex.Persistency;
using Elvavex.Web.Models;

namespace Elvavex.Web.Services;

/// <summary>
/// Keeps the open dialogs (a stack: a dialog opened from another one lies over it) and the shown
/// messages, and raises <see cref="Changed"/> when they change; <see cref="Elvavex.Web.Components.ModalHost"/>
/// renders them. A button runs the dialog's callback; the dialog closes unless the callback answers
/// false (or throws: then its message is shown in the dialog).
/// </summary>
public class ModalService
{
    private readonly object sync = new();
    private readonly List<ModalDialog> dialogs = new();
    private readonly List<ModalMessage> messages = new();
    private readonly EditableService editableService;
    private readonly IServiceProvider services;

    public ModalService(EditableService editableService, IServiceProvider services)
    {
        this.editableService = editableService;
        this.services = services;
    }

    public event Action Changed;

    internal IReadOnlyList<ModalDialog> Dialogs
    {
        get { lock (sync) return dialogs.ToArray(); }
    }

    internal IReadOnlyList<ModalMessage> Messages
    {
        get { lock (sync) return messages.ToArray(); }
    }

    public Task ShowConfirmAsync(string title, string text, Func<ModalButtonType, Task<bool>> callback)
    {
        return open(new ModalDialog(ModalDialogKind.Confirm, title, text)
        {
            Buttons = { ("Ano", ModalButtonType.Yes), ("Ne", ModalButtonType.Cancel) },
            OnButton = callback
        });
    }

    /// <summary>
    /// Asks for one value; the callback gets the button and, for OK, the text converted to T.
    /// </summary>
    public Task ShowInputAsync<T>(string title, string label, Func<ModalButtonType, T, Task> callback, T value = default)
    {
        var dialog = new ModalDialog(ModalDialogKind.Input, title, null)
        {
            Label = label,
            InputValue = value?.ToString(),
            Buttons = { ("OK", ModalButtonType.Ok), ("Zrušit", ModalButtonType.Cancel) }
        };
        dialog.OnButton = async button =>
        {
            var input = button == ModalButtonType.Ok ? (T)EditableFieldInfo.ConvertValue(dialog.InputValue, typeof(T)) : default;
            await callback(button, input);
            return true;
        };
        return open(dialog);
    }

    /// <summary>
    /// Shows a message; with <paramref name="time"/> (milliseconds) it goes away by itself.
    /// </summary>
    public Task ShowMessageAsync(MessageLevel level, string text, int time = 0)
    {
        var message = new ModalMessage(level, text, null);
        lock (sync) messages.Add(message);
        notify();
        if (time > 0) _ = removeLater(message, time);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows the exception's message (or <paramref name="message"/>); with <paramref name="details"/>
    /// also its type and stack trace.
    /// </summary>
    public Task ShowExceptionAsync(Exception ex, string message = null, bool details = false)
    {
        var shown = new ModalMessage(MessageLevel.Failure, message ?? ex.Message, details ? ex.ToString() : null);
        lock (sync) messages.Add(shown);
        notify();
        return Task.CompletedTask;
    }

    public Task<ModalProgress> ShowProgressAsync(string text)
    {
        var dialog = new ModalDialog(ModalDialogKind.Progress, null, text);
        dialog.Progress = new ModalProgress(notify);
        lock (sync) dialogs.Add(dialog);
        notify();
        return Task.FromResult(dialog.Progress);
    }

    /// <summary>
    /// Answers the top dialog with the button and closes it.
    /// </summary>
    public async Task CloseAsync(ModalButtonType button)
    {
        ModalDialog top;
        lock (sync) top = dialogs.LastOrDefault();
        if (top == null) return;
        await PressAsync(top, button);
        lock (sync) dialogs.Remove(top);
        notify();
    }

    /// <summary>
    /// Edits the context's target with the fields of its registered editable. OK checks the fields'
    /// validations first and saves an existing (not ForCreate) target; the callback gets whether OK
    /// was chosen and the target. A new target is left for the callback to save.
    /// </summary>
    public Task EditableAsync(string title, string description, EditableContext context, Func<bool, dynamic, Task<bool>> callback)
    {
        return EditableAsync<object>(title, description, context, (ok, target) => callback(ok, target));
    }

    public async Task EditableAsync<T>(string title, string description, EditableContext context, Func<bool, T, Task<bool>> callback)
    {
        var editable = editableService.GetEditable(context.Target);
        if (editable == null)
        {
            await ShowMessageAsync(MessageLevel.Failure, $"Položku '{context.Target?.GetType().Name ?? "null"}' nelze upravit: nemá editor.");
            return;
        }
        var options = editable.GetOptions(context);
        if (context.ForCreate ? !options.AllowPopupCreate : !options.AllowPopupEdit)
        {
            await ShowMessageAsync(MessageLevel.Failure, $"{options.EditTitle}: v dialogu to nelze.");
            return;
        }

        var dialog = new ModalDialog(ModalDialogKind.Editable, title ?? options.EditTitle, description ?? options.EditDescription)
        {
            Editable = editable,
            Context = context,
            Options = options,
            Buttons = { ("Uložit", ModalButtonType.Ok), ("Zrušit", ModalButtonType.Cancel) }
        };
        dialog.OnButton = async button =>
        {
            var ok = button == ModalButtonType.Ok;
            if (ok)
            {
                dialog.Errors = editable.GetFields(context)
                    .Select(it => (it.Name, message: it.Validate(context.Target)))
                    .Where(it => it.message != null)
                    .GroupBy(it => it.Name)
                    .ToDictionary(it => it.Key, it => it.First().message);
                if (dialog.Errors.Count > 0) return false;
                if (!context.ForCreate && context.Target != null) save(context.Target);
            }
            return await callback(ok, (T)context.Target);
        };
        await open(dialog);
    }

    /// <summary>
    /// A button of the dialog was chosen: runs its callback and closes it when the callback agrees.
    /// </summary>
    internal async Task PressAsync(ModalDialog dialog, ModalButtonType button)
    {
        bool close;
        try
        {
            dialog.Error = null;
            close = dialog.OnButton == null || await dialog.OnButton(button);
        }
        catch (Exception ex)
        {
            dialog.Error = ex.Message;
            close = false;
        }
        if (close)
        {
            lock (sync) dialogs.Remove(dialog);
        }
        notify();
    }

    /// <summary>
    /// A field of an editable dialog got a new value: an existing item is saved at once when its
    /// options allow autosave.
    /// </summary>
    internal Task FieldChangedAsync(ModalDialog dialog, EditableFieldInfo field)
    {
        dialog.Errors.Remove(field.Name);
        if (dialog.Options.AllowAutosave && !dialog.Context.ForCreate && dialog.Context.Target != null)
        {
            try
            {
                save(dialog.Context.Target);
            }
            catch (Exception ex)
            {
                dialog.Error = ex.Message;
            }
        }
        notify();
        return Task.CompletedTask;
    }

    internal void Dismiss(ModalMessage message)
    {
        lock (sync) messages.Remove(message);
        notify();
    }

    private void save(object target)
    {
        if (target is Elvavex.Contents.ContentBase content)
        {
            content.Save();
            return;
        }
        var serviceType = typeof(IPersistableService<>).MakeGenericType(target.GetType());
        var service = services.GetService(serviceType)
            ?? throw new InvalidOperationException($"No IPersistableService<{target.GetType().Name}> is registered.");
        serviceType.GetMethod(nameof(IPersistableService<IPersistable>.Save)).Invoke(service, new[] { target });
    }

    private Task open(ModalDialog dialog)
    {
        lock (sync) dialogs.Add(dialog);
        notify();
        return Task.CompletedTask;
    }

    private async Task removeLater(ModalMessage message, int time)
    {
        await Task.Delay(time);
        Dismiss(message);
    }

    private void notify() => Changed?.Invoke();
}

internal enum ModalDialogKind
{
    Confirm,
    Input,
    Progress,
    Editable
}

internal class ModalDialog
{
    public ModalDialog(ModalDialogKind kind, string title, string text)
    {
        Kind = kind;
        Title = title;
        Text = text;
    }

    public ModalDialogKind Kind { get; }

    public string Title { get; }

    public string Text { get; }

    public string Label { get; init; }

    public string InputValue { get; set; }

    public List<(string text, ModalButtonType button)> Buttons { get; } = new();

    public Func<ModalButtonType, Task<bool>> OnButton { get; set; }

    public ModalProgress Progress { get; set; }

    public IEditable Editable { get; init; }

    public EditableContext Context { get; init; }

    public EditableOptions Options { get; init; }

    /// <summary>
    /// Validation messages by field name.
    /// </summary>
    public Dictionary<string, string> Errors { get; set; } = new();

    public string Error { get; set; }
}

internal record ModalMessage(MessageLevel Level, string Text, string Details);

/// <summary>
/// The progress of a progress dialog: a maximum below zero shows work of unknown length.
/// </summary>
public class ModalProgress
{
    private readonly Action changed;

    internal ModalProgress(Action changed)
    {
        this.changed = changed;
    }

    public int Maximum { get; private set; } = -1;

    public int Value { get; private set; }

    public bool Finished { get; private set; }

    public Task Init(int maximum, int value)
    {
        Maximum = maximum;
        Value = value;
        changed();
        return Task.CompletedTask;
    }

    public Task Finish()
    {
        Finished = true;
        if (Maximum >= 0) Value = Maximum;
        changed();
        return Task.CompletedTask;
    }
}
