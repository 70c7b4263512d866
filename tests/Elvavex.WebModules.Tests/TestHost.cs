using Elvavex.Helpers;
using Elvavex.Sites;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Elvavex.WebModules.Tests;

/// <summary>
/// The stand-in framework and the library's own start, on a fresh data folder with site "base".
/// </summary>
public sealed class TestHost : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "elvavex-tests", Guid.NewGuid().ToString("N"));
    public string WebRoot => Path.Combine(Folder, "wwwroot");
    public IServiceProvider Services { get; }

    public TestHost(IServiceCollection? services = null, Func<IServiceCollection, IServiceProvider>? build = null)
    {
        Directory.CreateDirectory(WebRoot);
        services ??= new ServiceCollection();
        services.AddLogging();
        services.AddElvavexFramework(Path.Combine(Folder, "data"), WebRoot);
        services.AddElvavexWebModules();
        Services = build?.Invoke(services) ?? services.BuildServiceProvider();
        Elvavex.Environment.Services = Services;
        new Site("base") { Repository = "base" }.Save();
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>The texts of the mails written to the pickup folder.</summary>
    public static string[] Mails() => Directory.Exists(Elvavex.Web.Services.MessageService.PickupFolder)
        ? Directory.GetFiles(Elvavex.Web.Services.MessageService.PickupFolder).Select(File.ReadAllText).ToArray() : [];

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

/// <summary>
/// A bunit context on a <see cref="TestHost"/>: components render with site "base", the given
/// URL and route values, as a visitor or as an administrator.
/// </summary>
public class ComponentHost : Bunit.BunitContext
{
    public TestHost Host { get; }

    public ComponentHost(bool admin = false, string url = "http://localhost/", Dictionary<string, object>? routeValues = null, Action<IServiceCollection>? services = null)
    {
        JSInterop.Mode = Bunit.JSRuntimeMode.Loose;
        this.AddBunitPersistentComponentState();
        services?.Invoke(Services);
        Host = new TestHost(Services, _ => Services);
        var state = new Elvavex.Web.Services.FrontRequestState
        {
            Site = new Site("base").AsActual(),
            RawUrl = url,
            IsAdmin = admin,
            IsSysadmin = admin
        };
        foreach (var value in routeValues ?? new()) state.RouteValues[value.Key] = value.Value;
        Services.GetRequiredService<Elvavex.Web.Services.FrontRequestInfoService>().SetState(state);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Host.Dispose();
    }
}
