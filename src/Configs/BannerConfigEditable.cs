/*
 * Offers the base module config editor fields for banners minus HasDetail, so that flag keeps the
 * false set in BannerConfig's constructor.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables;
using Elvavex.Web.Models;
using System.Collections.Generic;
using System.Linq;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Services.Editable;

namespace Elvavex.WebModules.Configs;

public class BannerConfigEditable : ModuleConfigEditable<BannerConfig>
{
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        var configFields = base.GetFields(context);
        // Where is lazy; filtering runs when the caller enumerates the fields.
        var filteredConfigFields = configFields.Where(it => it.Name != "HasDetail");

        return filteredConfigFields;
    }
}
