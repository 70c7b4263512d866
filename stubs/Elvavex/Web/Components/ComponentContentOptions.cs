// Stand-in for the Elvavex CMS framework: options of a module's content render.
namespace Elvavex.Extensions.Web.Models;

public class ComponentContentOptions
{
    /// <summary>False renders the content bare, without the admin menu and the component wrapper.</summary>
    public bool RenderDevcomponent { get; set; } = true;
}
