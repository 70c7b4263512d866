/*
 * Edits an uploaded document through a file picker, a title and a toolbar-less rich text field.
 * After the base handling of a delete event, it removes the stored file from disk. It then removes
 * the file's folder if the folder is left empty.
 */
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Editables
{
    public class DocumentEditable : ContentEditable<Document>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.ContentField(it => it.FileName).WithEditor(EditFieldType.File);
            yield return this.ContentField(it => it.Title);
            yield return this.ContentField(it => it.Text).WithEditor(EditFieldType.RichEditorNoToolbar);
        }

        /// <summary>
        /// Runs for every edit event, but only Deleted states touch the file system.
        /// </summary>
        public override async Task OnEvent(EditableEventArgs e)
        {
            // The base handling runs before any file is touched.
            await base.OnEvent(e);
            if (e.EditState == EditState.Deleted)
            {
                // FileName is treated as a file system path to the stored file.
                var fi = new System.IO.FileInfo(e.Context.GetTarget<Document>().FileName);
                // When the file is already gone, nothing is deleted and the folder is left as is.
                if (fi.Exists)
                {
                    fi.Delete();
                    // After the file is deleted, its folder is removed only if nothing, neither
                    // files nor subfolders, remains in it.
                    if (!fi.Directory.GetFileSystemInfos().Any()) fi.Directory.Delete();
                }
            }
        }
        public override EditableOptions GetOptions(EditableContext context)
        {


            return new EditableOptions()
            {
                EditTitle = context.ForCreate ? "Nový soubor" : "Upravit soubor",
                EditDescription = "",
                OnGetDeleteConfirm = (m) =>
                {
                    return $"Opravdu chcete odstranit soubor '{m.GetTarget<Document>().FileName}'?";
                }
            };
        }
    }
}
