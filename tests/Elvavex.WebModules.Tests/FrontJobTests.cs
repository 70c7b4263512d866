using Bunit;
using Elvavex.Helpers;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Configs;

namespace Elvavex.WebModules.Tests;

public class FrontJobTests
{
    [Fact]
    public void Popup_shows_inside_its_dates_and_closing_hides_it()
    {
        using var ctx = new ComponentHost();
        new PopupConfig { SiteName = "base", ModuleKey = "popup", Title = "Akce", Text = "<b>Sleva</b>", FromDate = DateTime.Now.AddDays(-1), ToDate = DateTime.Now.AddDays(1) }.Save();

        var popup = ctx.Render<DevPopup>(p => p.Add(it => it.ModuleKey, "popup"));
        Assert.Contains("<b>Sleva</b>", popup.Markup);
        popup.Find("button.p-close").Click();
        Assert.DoesNotContain("pop-component", popup.Markup);
    }
}
