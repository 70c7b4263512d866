/*
 * Defines a popup module config and its editor field list. GetFields yields descriptors lazily:
 * sysadmins first get the base module fields without ContentComponent plus styling and closing
 * options, all in the SysAdmin group, then the fields every editor sees. Popup text gets an HTML
 * editor for sysadmins and a plain text area for others. PopupConfig defaults to a 720-hour cookie
 * and closing on a click anywhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvavex.Web.Services;
using Elvavex.Helpers;
using Elvavex.WebModules.Editables;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Editable;

namespace Elvavex.WebModules.Configs;

public class PopupConfigEditable : ModuleConfigEditable<PopupConfig>
{
    private FrontRequestInfoService frontRequestInfoService;

    /// <summary>
    /// Supplies the current request state used to decide which fields are shown.
    /// </summary>
    public PopupConfigEditable(FrontRequestInfoService frontRequestInfoService)
    {
        this.frontRequestInfoService = frontRequestInfoService;
    }

    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        // A missing state counts as not sysadmin.
        bool isSysAdmin = frontRequestInfoService.GetState()?.IsSysadmin ?? false;
        if (isSysAdmin)
        {
            var baseFields = base.GetFields(context);
            // ContentComponent is hidden even from sysadmins; the rest of the base fields move
            // into the SysAdmin group.
            foreach (var f in baseFields.Where(it => it.Name != nameof(PopupConfig.ContentComponent)))
                yield return f.WithGroup("SysAdmin");
            yield return this.Field(it => it.ClassName).WithTitle("CSS classname").WithGroup("SysAdmin");
            yield return this.Field(it => it.ButtonTitle).WithTitle("Titulek tlačítka").WithGroup("SysAdmin");
            yield return this.Field(it => it.SysadminOnly).WithTitle("Pouze pro SysAdmin").WithGroup("SysAdmin").WithEditor(EditFieldType.Checkbox);
            yield return this.Field(it => it.CloseEverywhere).WithTitle("Zavřít klikem všude").WithGroup("SysAdmin").WithEditor(EditFieldType.Checkbox);
            yield return this.Field(it => it.MustCloseWithButton).WithTitle("Musí zavřít tlačítkem").WithGroup("SysAdmin").WithEditor(EditFieldType.Checkbox);
        }

        var field = this.Field(it => it.Text).WithTitle("Text").WithGroup("Text");
        // HTML markup is editable only by sysadmins.
        field = isSysAdmin ? field.WithEditor(EditFieldType.Html) : field.WithEditor(EditFieldType.TextArea);
        yield return field;

        // The date and cookie fields below are shown to all editors, whatever their role.
        yield return this.Field(it => it.FromDate).WithTitle("Od data", "Datum od kterého se začne popup zobrazovat zákazníkům").WithEditor(EditFieldType.Date);
        yield return this.Field(it => it.ToDate).WithTitle("Do data", "Datum od kterého dojde ke skrytí popupu pro zákazníky").WithEditor(EditFieldType.Date);
        yield return this.Field(it => it.CookieHours).WithTitle("Platnost cookie (hod)", "Platnost v hodinách kdy popup vyskočí znovu");
        yield return this.Field(it => it.Title).WithTitle("Titulek", "Titulek je nutné měnit pro každý nový popup");
        yield return this.Field(it => it.Image).WithTitle("Obrázek").WithImageEditor();
        yield return this.Field(it => it.Link).WithTitle("Odkaz", "Odkaz z popupu na jinou webovou adresu. Nemusí být vyplněn.");
    }
}

public class PopupConfig : ModuleConfigBase
{
    /// <summary>
    /// 30 * 24 = 720 hours, i.e. thirty days before the popup shows again.
    /// </summary>
    public int CookieHours { get; set; } = 30 * 24;
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public bool CloseEverywhere { get; set; } = true;
    public bool MustCloseWithButton { get; set; } = false;
    public string ClassName { get; set; }
    public bool SysadminOnly { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public string ButtonTitle { get; set; }
    public string Image { get; set; }
    public string Link { get; set; }
}
