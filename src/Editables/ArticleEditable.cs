/*
 * Builds the article edit form: plain, date and HTML fields, then an optional tag checklist. The
 * checklist depends on the module's article config. It appears only when the context names a
 * module, the config uses predefined tagging and the service returns at least one tag. The
 * injected article service is used only to fetch those tags. The form's title depends on whether
 * the article is new, and the delete prompt quotes the article's title.
 */
using Elvavex.WebModules.Models;
using Elvavex.Helpers;
using Elvavex.WebModules.Services;
using Elvavex.Web.Services;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Editable;
using Elvavex.Web.Components.Editable;
using Elvavex.WebModules.Configs;

namespace Elvavex.WebModules.Editables
{
    public class ArticleEditable : ContentEditable<Article>
    {
        /// <summary>
        /// Used only by GetFields, to read the tag list for the current module.
        /// </summary>
        ArticleService articleService;
        public ArticleEditable(ArticleService articleService)
        {
            this.articleService = articleService;
        }
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.ContentField(it => it.Title);
            yield return this.ContentField(it => it.Author);
            yield return this.ContentField(it => it.Date).WithEditor(EditFieldType.DateAndTime);
            yield return this.ContentField(it => it.ExposeDate).WithEditor(EditFieldType.DateAndTime);
            yield return this.ContentField(it => it.HideDate).WithEditor(EditFieldType.DateAndTime).WithTitle("Datum skrytí", "Datum skrytí je nutné vyplnit včetně času, jinak nedojde k jeho uložení.");
            yield return this.ContentField(it => it.Sequence).WithEditor(EditFieldType.Integer);
            yield return this.ContentField(it => it.Published);
            yield return this.ContentField(it => it.Image).WithImageEditor();
            yield return this.ContentField(it => it.Perex).WithGroup("Obsah").WithEditor(EditFieldType.Html);
            yield return this.ContentField(it => it.Text).WithGroup("Obsah").WithEditor(EditFieldType.Html);
            // Without a module key there is no config to consult, so the form ends after the text
            // fields.
            if (!string.IsNullOrEmpty(context.ModuleKey))
            {
                // The config is addressed by site name and module key taken from the edit context.
                var config = new ArticleConfig() { SiteName = context.SiteName, ModuleKey = context.ModuleKey }.AsActual();
                var (tagtype, tags) = articleService.GetEditTags(context, config);
                // A null tag list and an empty one both skip the field, because the comparison
                // with true fails for null as well as for false.
                if (tagtype == ArticleTagging.Predefined && tags?.Any() == true)
                {
                    // AllowNull lets an article be saved with no tag ticked. The lookup factory
                    // captures the tag list fetched above.
                    yield return this.ContentField(it => it.Tags).WithTitle("Tagy článku")
                           .WithLookupEditor(() => new StringLookupOptions(tags.ToArray())
                           {
                               LookupType = LookupType.CheckBoxes,
                               AllowNull = true
                           });

                }
            }


        }
        public override EditableOptions GetOptions(EditableContext context)
        {


            // EditDescription is set to an empty string.
            return new EditableOptions()
            {
                EditTitle = context.ForCreate ? "Nový článek" : "Upravit článek",
                EditDescription = "",
                OnGetDeleteConfirm = (m) =>
                {
                    // The prompt takes the title from the article targeted by the delete.
                    return $"Opravdu chcete odstranit článek '{m.GetTarget<Article>().Title}'?";
                }
            };
        }
    }
}
