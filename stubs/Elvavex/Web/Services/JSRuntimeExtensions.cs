// Stand-in for the Elvavex CMS framework: calls of the page's script from the modules.
using Microsoft.JSInterop;

namespace Elvavex.Web.Extensions;

public static class JSRuntimeExtensions
{
    /// <summary>
    /// Tells the page's script that a module has rendered (<c>elvavex.afterComponentRender</c> of
    /// _content/Elvavex/elvavex.js, which raises the DOM event "elvavex:componentrendered").
    /// </summary>
    public static async Task AfterComponentRender(this IJSRuntime jsRuntime, string componentName, string moduleKey)
    {
        try
        {
            await jsRuntime.InvokeVoidAsync("elvavex.afterComponentRender", componentName, moduleKey);
        }
        catch (JSDisconnectedException)
        {
            // The circuit has gone; there is no page to tell.
        }
    }
}
