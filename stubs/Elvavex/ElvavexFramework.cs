// Stand-in for the Elvavex CMS framework: registration of the whole stand-in.
using Elvavex.Contents;
using Elvavex.Persistency;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex;

public static class ElvavexFramework
{
    /// <summary>
    /// Registers the stand-in framework: configs and contents under dataFolder, files under webRoot.
    /// </summary>
    public static IServiceCollection AddElvavexFramework(this IServiceCollection services, string dataFolder, string webRoot)
        => services.AddElvavexPersistence(dataFolder, webRoot).AddElvavexContents().AddElvavexFront().AddElvavexEditing();
}
