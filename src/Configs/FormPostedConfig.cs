/*
 * Configures form submission content: whether posted forms are saved, the message shown to the
 * client, form reset, antibot type, redirect URL, mail configs referenced by UUID and a state
 * config UUID. Defaults are no saving and a reset after posting.
 */
namespace Elvavex.WebModules.Configs;

using Elvavex.Contents;
using Elvavex.Web.Models;
using Elvavex.WebModules.Models;
using Microsoft.Extensions.Options;

//FormPosted is content

public class FormPostedConfig : ContentConfigBase<FormPosted>, IStateConfigReference, IComponentModel
{
    public bool SaveForm { get; set; }
    public string ClientMessage { get; set; }
    public bool ResetForm { get; set; }
    public AntibotType AntibotType { get; set; }
    public string RedirectUrl { get; set; }
    public string[] MailConfigsUUIDs { get; set; }
    public string ContentType { get; set; }

    public FormPostedConfig()
    {
        FolderName = "Forms~default";
        HasDetail = false;
        Lightbox = false;
        SaveForm = false;
        ResetForm = true;
        AntibotType = AntibotType.Default;
    }

    public string StateConfigUUID { get; set; }

    /// <summary>
    /// Fixed false, so this config never reports itself as empty.
    /// </summary>
    public bool IsEmpty => false;
}
