/*
 * Builds the edit form for a menu item: title, hidden sequence, published flag and target in the
 * "base" group, plus a "Typ" field for Page that uses the custom MenuTypeEditor. It also sets
 * create and edit titles, a fixed description and a delete prompt naming the item.
 */
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Components.Editors;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Editables
{
    public class MenuEditable : ContentEditable<Menu>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.ContentField(b => b.Title, "base");
            yield return this.ContentField(b => b.Sequence, "base").WithEditor(EditFieldType.Hidden);
            yield return this.ContentField(b => b.Published, "base");
            yield return this.ContentField(b => b.Target, "base");


            // Page is declared with Field instead of ContentField and has no "base" group; its
            // label and editor are set explicitly here.
            yield return this.Field(b => b.Page).WithTitle("Typ").WithCustomEditor<MenuTypeEditor>();
        }

        public override EditableOptions GetOptions(EditableContext context)
        {
            return new EditableOptions
            {
                EditTitle = context.ForCreate ? "Nová položka menu" : "Upravit položku menu",
                EditDescription = "Položka menu slouží k navigaci mezi stránkami a umožňuje vkládat odkazy na externí weby.",
                OnGetDeleteConfirm = (EditableContext m) => $"Opravdu chcete odstranit položku menu '{m.GetTarget<Menu>().Title}'?"
            };
        }
    }
}
