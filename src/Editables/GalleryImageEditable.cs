/*
 * Builds the edit form for a gallery image: all its fields sit in the "base" group, with an image
 * picker, a hidden sequence and a textarea for the text. It also sets the dialog title for create
 * versus edit and a delete prompt that names the image by its title, or by its file name when the
 * title is empty.
 */
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Models;
using System.IO;

namespace Elvavex.WebModules.Editables
{
    public class GalleryImageEditable : ContentEditable<GalleryImage>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.ContentField(b => b.Image, "base").WithImageEditor();
            yield return this.ContentField(b => b.Title, "base");
            // Sequence is kept in the form as a hidden field, so it is sent with the item but not
            // shown for editing.
            yield return this.ContentField(b => b.Sequence, "base").WithEditor(EditFieldType.Hidden);
            yield return this.ContentField(b => b.Published, "base");
            yield return this.ContentField(b => b.Text, "base").WithEditor(EditFieldType.Textarea);
        }

        protected virtual string GetItemTitle(GalleryImage image)
        {
            // Falls back to the image path's bare file name, so an empty title with Image
            // "photos/beach.jpg" yields "beach".
            return !string.IsNullOrEmpty(image.Title) ? image.Title : Path.GetFileNameWithoutExtension(image.Image);
        }

        public override EditableOptions GetOptions(EditableContext context)
        {
            return new EditableOptions
            {
                EditTitle = context.ForCreate ? "Nová fotografie" : "Upravit fotografii",
                EditDescription = "",
                OnGetDeleteConfirm = (EditableContext m) => $"Opravdu chcete odstranit fotografii '{GetItemTitle(m.GetTarget<GalleryImage>())}'?"
            };
        }
    }
}
