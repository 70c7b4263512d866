/*
 * Menu content config adding settings for the layout of new pages and the root page.
 */
using Elvavex.Contents;
namespace Elvavex.WebModules.Configs;

public class MenuConfig : ContentConfigBase<Elvavex.WebModules.Models.Menu>
{
    public string NewPageLayout { get; set; }
    public string RootPage { get; set; }
}
