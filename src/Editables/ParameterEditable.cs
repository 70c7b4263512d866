/*
 * Defines the edit form and grid columns for Parameter content. GetFields yields fields in a fixed
 * order, and the optional ones depend on whether the item is being created and on the current
 * parameter's type: on create everything is shown, while on edit Unit appears only for Number
 * parameters and Values only for Selection ones. GetOptions enables popup create and edit and
 * turns autosave on only for existing items.
 */
using System;
using System.Collections.Generic;
using Elvavex.WebModules.Models;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Helpers;

namespace Elvavex.WebModules.Editables
{
    public class ParameterEditable : ContentEditable<Parameter>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            // This may be null; the ?. comparisons below then evaluate false, so the
            // type-dependent fields show only when creating.
            var _target = context.GetTarget<Parameter>();

            yield return EditableHelpers.ContentField(this, it => it.Title)
                .WithTitle("Titulek parametru")
                .WithNotNull("Titulek parametru je povinný")
                .WithGrid(1);

            // The machine name is offered only on create; editing an existing parameter never
            // shows it.
            if (context.ForCreate)
            {
                yield return EditableHelpers.ContentField(this, it => it.UserKey)
                    .WithEditor(EditFieldType.Textbox)
                    .WithTitle("Název parametru", "Strojový název parametru pro filtraci v url");
            }

            // Grid column 2 shows the enum's description text instead of the stored value, and
            // sorting by it is turned off.
            yield return EditableHelpers.ContentField(this, it => it.Type)
                .WithTitle("Typ parametru")
                .WithGrid(2, dataProvider: (Parameter o) => o.TypeEnumValue.GetEnumDescription(), sortable: false)
                .WithEnumEditor<ParameterType>();

            // On create the type is not chosen yet, so both Unit and Values are offered; on edit a
            // Selection parameter, for example, shows Values but not Unit.
            if (context.ForCreate || _target?.TypeEnumValue == ParameterType.Number)
            {
                yield return EditableHelpers.ContentField(this, it => it.Unit)
                    .WithTitle("Jednotka parametru");
            }

            if (context.ForCreate || _target?.TypeEnumValue == ParameterType.Selection)
            {
                yield return EditableHelpers.ContentField(this, it => it.Values)
                    .WithEditor(EditFieldType.Textarea)
                    .WithTitle("Hodnoty parametru", "Seznam možných hodnot parametru, každá hodnota na jedné řádce.");
            }

            yield return EditableHelpers.ContentField(this, it => it.FiltrationType)
                .WithTitle("Možnosti filtrace")
                .WithGrid(3, dataProvider: (Parameter o) => o.FiltrationTypeEnumValue.GetEnumDescription(), sortable: false)
                .WithEnumEditor<ParameterFiltrationType>();

            yield return EditableHelpers.ContentField(this, it => it.ShowInDetail)
                .WithEditor(EditFieldType.Checkbox)
                .WithGrid(4)
                .WithTitle("Zobrazit v detailu");

            // Sequence has an editor but no grid column, unlike the surrounding fields.
            yield return EditableHelpers.ContentField(this, it => it.Sequence)
                .WithEditor(EditFieldType.Numbox)
                .WithTitle("Pozice parametru", "Pozice parametru v detailu a ve filtraci");

            yield return EditableHelpers.ContentField(this, it => it.Published)
                .WithEditor(EditFieldType.Checkbox)
                .WithGrid(5)
                .WithTitle("Parametr povolen");
        }

        public override EditableOptions GetOptions(EditableContext context)
        {
            // Autosave is off on the create form and on for existing parameters; the delete prompt
            // quotes the target's title.
            return new EditableOptions()
            {
                AllowPopupCreate = true,
                AllowPopupEdit = true,
                AllowAutosave = !context.ForCreate,
                EditTitle = context.ForCreate ? "Nový parametr" : "Upravit parametr",
                EditDescription = "",
                OnGetDeleteConfirm = m =>
                {
                    // The prompt reads the title from the item being deleted, via the context
                    // passed in.
                    return $@"Opravdu chcete odstranit parametr '{m.GetTarget<Parameter>().Title}'?";
                },
            };      
        }
    }
}
