using Elvavex.Persistency;
using Elvavex.Helpers;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Editable.Options;
using Elvavex.WebModules.Components.Editors;


namespace Elvavex.WebModules.Models
{
    /// <summary>
    /// Edits a state: its name, its title and a required multi-select of mail configs. The mail
    /// configs are listed from the state's site.
    /// </summary>
    public class StateEditable : EditableBase<State>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.Field(it => it.Name);
            yield return this.Field(it => it.Title);
            // The lookup is built by a factory, so the mail config provider is resolved from the
            // service environment only when the editor needs it.
            yield return this.Field(it => it.MailConfigsUUIDs).WithTitle("Mails").WithMultiLookupEditor(() =>
            {
                var provider = Environment.GetService<IPersistableService<MailConfig>>();
                return new SitePersistableLookupOptions<MailConfig>(provider)
                {
                    GetSiteName = () => context.GetTarget<State>()?.Config?.SiteName ?? "base",
                    AllowNull = false,
                    MultiValueConverter = (e) => e.Cast<string>().ToArray()
                };
            });
        }
    }

}
