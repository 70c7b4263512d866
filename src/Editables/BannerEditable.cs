/*
 * Builds the banner edit form: a name, an optional link, an optional target window name and an
 * image. It also sets the create and edit titles and a delete prompt that quotes the banner's
 * name.
 */
using Elvavex.WebModules.Models;
using Elvavex.Helpers;
using Elvavex.Web.Services;
using Elvavex.Web.Models;

namespace Elvavex.WebModules.Editables
{
    public class BannerEditable : ContentEditable<Banner>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.Field(it => it.Name);
            // The help text says clicking the banner opens the link only when a URL is entered.
            yield return this.Field(it => it.Link).WithTitle("Odkaz", "Pokud zadáte url odkazu, otevře se kliknutím na banner");
            // The help text says any name opens the link in another window, and an empty value
            // does not.
            yield return this.Field(it => it.Target).WithTitle("Otevřít v", "Pokud chcete otevřít odkaz v jiném okně, napište nějaký název (např. odkazy), jinak nechte prázdný");
            yield return this.Field(it => it.Image).WithImageEditor();
        }
        public override EditableOptions GetOptions(EditableContext context)
        {


            return new EditableOptions()
            {
                EditTitle = context.ForCreate ? "Nový banner" : "Upravit banner",
                EditDescription = "",
                OnGetDeleteConfirm = (m) =>
                {
                    // The prompt quotes the name of the banner being deleted.
                    return $"Opravdu chcete odstranit banner '{m.GetTarget<Banner>().Name}'?";
                }
            };
        }
    }
}
