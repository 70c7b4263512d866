// Stand-in for the Elvavex CMS framework: registration of the contents services.
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Contents;

public static class ContentsServiceCollectionExtensions
{
    public static IServiceCollection AddElvavexContents(this IServiceCollection services)
    {
        // One instance for every provider built from this collection, so script items and
        // upgrades given through a temporary provider are kept.
        services.AddSingleton<IDatabaseHelper>(new DatabaseHelper());
        services.AddTransient<RepositoryService>();
        services.AddOptions<SchemaResourceOptions>();
        return services;
    }
}
