/*
 * Defines the form for a ParameterValue: a lookup of the owning Parameter and a Value field.
 * GetOptions supplies create and edit titles and a delete prompt quoting the value.
 */
using System.Collections.Generic;
using Elvavex.Web.Services;
using Elvavex.Helpers;
using Elvavex.WebModules.Models;
using Elvavex.Web.Models;

namespace Elvavex.WebModules.Editables
{
    public class ParameterValueEditable : ContentEditable<ParameterValue>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return EditableHelpers.ContentField(this, it => it.ParameterUUID)
                .WithTitle("Parametr")
                .WithLookupEditor<Parameter>(o =>
                {
                    // No empty choice is allowed, so every value must name a parameter. LookupKey
                    // makes the parameter's UUID the stored value, and LookupFields makes Title
                    // the shown text.
                    o.AllowNull = false;
                    o.LookupType = Elvavex.Web.Components.Editable.LookupType.server;
                    o.LookupKey = "UUID";
                    o.LookupFields = new[] { "Title" };
                    return o;
                });

            // No title or editor is set here, so the helper's defaults for the Value property
            // apply.
            yield return EditableHelpers.ContentField(this, it => it.Value);
        }

        public override Elvavex.Web.Models.EditableOptions GetOptions(EditableContext context)
        {
            return new Elvavex.Web.Models.EditableOptions()
            {
                EditTitle = context.ForCreate ? "Nová hodnota parametru" : "Upravit hodnotu parametru",
                EditDescription = "",
                OnGetDeleteConfirm = m =>
                {
                    return $@"Opravdu chcete odstranit hodnotu patametru produktu: '{m.GetTarget<ParameterValue>().Value}'?";
                },
            };
        }

    }
}
