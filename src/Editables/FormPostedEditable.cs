/*
 * Shows a form submitted from the website: contact fields, the source URL and the message text. It
 * adds a State field only when three things hold: the context names a module, that module's form
 * config is found, and the config links to a state config. That field uses a custom state editor
 * bound to the state config. Creating entries from a popup is switched off, and the delete prompt
 * identifies the submission by its date, sender name and email.
 */
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Components.Editors;

namespace Elvavex.WebModules.Editables
{
    public class FormPostedEditable : ContentEditable<FormPosted>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.ContentField(it => it.Name).WithEditor(EditFieldType.Line);
            yield return this.ContentField(it => it.Email).WithEditor(EditFieldType.Line);
            yield return this.ContentField(it => it.Phone).WithEditor(EditFieldType.Line);
            // Url holds the page the form was sent from, per its title and help text.
            yield return this.ContentField(it => it.Url).WithEditor(EditFieldType.Line).WithTitle("Odeslán z", "Odkud byl formulář odeslán");
            yield return this.ContentField(it => it.Text).WithEditor(EditFieldType.MultiLine);
            // States belong to a module's config, so without a module key the form has no State
            // field.
            if (!string.IsNullOrEmpty(context.ModuleKey))
            {
                var formConfig = new FormPostedConfig() { SiteName = context.SiteName, ModuleKey = context.ModuleKey }.AsActual();
                if (formConfig != null)
                {
                    // The config is read through IStateConfigReference, whose GetStateConfig
                    // returns null when no state config UUID is set.
                    var stateConfig = ((IStateConfigReference)formConfig).GetStateConfig(context.SiteName);
                    if (stateConfig != null)
                    {
                        // The state editor receives the resolved state config as its parameter, so
                        // it can offer that config's states.
                        yield return this.ContentField(it => it.State)
                         .WithCustomEditor<StateFieldEditor>(new ControlParam<Configs.IStateConfig>(stateConfig));
                    }
                }
            }

        }
        public override EditableOptions GetOptions(EditableContext context)
        {
            // AllowPopupCreate is false, so no new submission can be started from a popup.
            return new EditableOptions()
            {
                AllowPopupCreate = false,
                EditTitle = context.ForCreate ? "Nová formulář" : "Zobrazit poslaný formulář",
                EditDescription = "Formulář zaslaný uživateli z webu.",
                OnGetDeleteConfirm = (m) =>
                {
                    // The creation time is stored in UTC. It is converted to local time and
                    // formatted as day, month and four-digit year.
                    return $"Opravdu chcete odstranit formulář z '{m.GetTarget<FormPosted>().UtcCreationDate.ToLocalTime():dd.MM. yyyy}' od '{m.GetTarget<FormPosted>().Name} ({m.GetTarget<FormPosted>().Email})'?";
                }
            };
        }
    }
}
