using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Authorization;
using JalmeTra.Updater.Tests.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace DorriTix.Updater.Client.Tests;

/// <summary>
/// The client composed as the program composes it, with its appsettings.json pointed at the
/// stand-in server, and doubles at the Windows borders only.
/// </summary>
public class TestClient(ServerFixture server)
{
    public static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "Resources\\customsettings.json");

    public RegeditDouble Regedit { get; } = new();
    public ProcessesDouble Processes { get; } = new();
    public NotificationDouble Notification { get; } = new();
    public InstallerDouble Installer => _installer ??= new InstallerDouble(Regedit);
    private InstallerDouble? _installer;

    /// <summary>Drops the sign-in that a start would take from the token cache.</summary>
    public static void ForgetCachedToken()
    {
        var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalmeTra_BOX", "cache");
        if (File.Exists(cache))
        {
            File.Delete(cache);
        }
    }

    public ServiceProvider Compose(bool autoUpdate = false, bool showNotification = true)
    {
        File.WriteAllText(SettingsPath, $$"""{"AutoUpdate":{{autoUpdate.ToString().ToLower()}},"ShowNotification":{{showNotification.ToString().ToLower()}},"NotificationPosition":"BottomRight"}""");
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["WebAppServer:ServerUrl"] = server.Address.ToString(),
                ["Updater:DueTime"] = "0",
                ["Updater:Url"] = server.Address + "updates/feed.xml"
            })
            .Build();
        var services = new ServiceCollection().AddClient(configuration);
        services.AddSingleton<IToolsRegedit>(Regedit);
        services.AddSingleton<IToolsInstaller>(Installer);
        services.AddSingleton<IProcessesObserver>(Processes);
        services.AddSingleton<IApplicationNotification>(Notification);
        return services.BuildServiceProvider();
    }

    /// <summary>The client composed and signed in, as from the link of the email's login.</summary>
    public async Task<ServiceProvider> SignedIn(string email, bool autoUpdate = false)
    {
        var services = Compose(autoUpdate);
        await services.GetRequiredService<TokenService>().AuthorizeClient(await server.LoginLink(email));
        return services;
    }
}
