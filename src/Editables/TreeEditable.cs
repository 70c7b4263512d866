/*
 * Defines the edit form for Tree categories: title, order, publish flag, image, parent category
 * and rich-text content, with the same fields on create and edit. The parent is picked through a
 * tree lookup built from the context and may be left empty, and TreeLookupOptions treats a row
 * with an empty parent as a root. GetOptions gives the create and edit titles and a delete prompt
 * that names the category.
 */
using System.Collections.Generic;

using Elvavex.Web.Services;
using Elvavex.Helpers;
using Elvavex.WebModules.Models;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Configs;

namespace Elvavex.WebModules.Editables
{
    public class TreeEditable : ContentEditable<Tree>
    {      

        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            // A missing title is rejected with the given message.
            yield return EditableHelpers.ContentField(this, it => it.Title)
                .WithNotNull("Titulek kategorie je povinný");

            yield return EditableHelpers.ContentField(this, it => it.Sequence)
                .WithEditor(Web.Models.EditFieldType.Numbox);

            yield return EditableHelpers.ContentField(this, it => it.Published);

            yield return EditableHelpers.ContentField(this, it => it.Image)
                .WithImageEditor(); 

            yield return EditableHelpers.ContentField(this, it => it.ParentTreeUUID)
                .WithTreeLookupEditor(context, (opts)=> { opts.AllowNull = true;});

            // The rich text goes into its own "Obsah" group after the main fields.
            yield return EditableHelpers.ContentField(this, it => it.Text)
                .WithGroup("Obsah")
                .WithEditor(Web.Models.EditFieldType.Rich);
        }

        public override EditableOptions GetOptions(EditableContext context)
        {
            return new EditableOptions()
            {
                EditTitle = context.ForCreate ? "Nová kategorie" : "Upravit kategorii",
                EditDescription = "",
                OnGetDeleteConfirm = m =>
                {
                    // The prompt reads the title from the category being deleted.
                    return $@"Opravdu chcete odstranit kategorii '{m.GetTarget<Tree>().Title}'?";
                },                
            };            
        }
    }
}
