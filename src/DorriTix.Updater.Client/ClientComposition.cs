/*
 * Registers the client's options, logger, HTTP clients, sign-in services, view models and views in
 * one service collection, which the host builds at startup. The server address is read from
 * configuration once and given to all three HTTP clients. ToolsApi requests carry the bearer token
 * that TokenRefresher has when each ToolsApi is created.
 */
using System.IO;
using System.Net.Http.Headers;
using DorriTix.Updater.Client.Abstractions;
using DorriTix.Updater.Client.Services;
using DorriTix.Updater.Client.Services.Authorization;
using DorriTix.Updater.Client.Services.Extensions;
using DorriTix.Updater.Client.Services.Models.Options;
using DorriTix.Updater.Client.Utils;
using DorriTix.Updater.Client.View;
using DorriTix.Updater.Client.ViewModels;
using JalmeTra.Updater.Sdk;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace DorriTix.Updater.Client;

public static class ClientComposition
{
    /// <summary>
    /// The program's services, view models and views, with the server's address and the options
    /// from the configuration. The views need WPF, so they join only on Windows.
    /// </summary>
    public static IServiceCollection AddClient(this IServiceCollection services, IConfiguration configuration)
    {
        // Each options type is bound to the configuration section named by its own constant.
        services.Configure<WebAppServerOption>(configuration.GetSection(WebAppServerOption.WebAppServer));
        services.Configure<AuthorizationOption>(configuration.GetSection(AuthorizationOption.Authorization));
        services.Configure<NotificationOption>(configuration.GetSection(NotificationOption.Notification));
        services.Configure<UpdaterOption>(configuration.GetSection(UpdaterOption.Updater));
        services.Configure<UriSchemeOption>(configuration.GetSection(UriSchemeOption.UriScheme));
        services.AddSingleton(configuration);
        // Logs go to JalmeTra_BOX\logs under the user's local application data, and a new file is
        // started each day.
        services.AddSingleton<ILogger>(_ => new LoggerConfiguration()
            .WriteTo.File(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "JalmeTra_BOX", "logs", "log.txt"), rollingInterval: RollingInterval.Day)
            .CreateLogger());

        services.AddServices();
        // The address is read from configuration here because the HTTP clients need it at
        // registration; a missing key makes new Uri throw at startup.
        var server = new Uri(configuration[$"{WebAppServerOption.WebAppServer}:{nameof(WebAppServerOption.ServerUrl)}"]!);
        // Named clients, so TokenService and TokenRefresher each ask the client factory for their
        // own client by name.
        services.AddHttpClient("TokenService", client => client.BaseAddress = server);
        services.AddHttpClient("TokenRefresher", client => client.BaseAddress = server);
        // This delegate runs each time a ToolsApi client is created, so a token refreshed later
        // reaches only ToolsApi instances created after that.
        services.AddHttpClient<ToolsApi>((provider, client) =>
        {
            client.BaseAddress = server;
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", provider.GetRequiredService<TokenRefresher>().GetToken());
        });
        services.AddSingleton<TokenRefresher>();
        services.AddSingleton<TokenService>();
        services.AddSingleton<IDuplicateWindowOpenObserver, DuplicateWindowOpenObserver>();

        // View models shared by one window are singletons, so the view and the code that drives it
        // see the same instance.
        services.AddSingleton<AuthVm>();
        services.AddSingleton<HostVm>();
        services.AddSingleton<MainVm>();
        services.AddSingleton<ManageVm>();
        services.AddSingleton<SettingVm>();
        services.AddSingleton<UpdaterBoxVm>();
        services.AddSingleton<ReleaseProductsBoxVm>();
        services.AddSingleton<ReleaseCandidateProductsBoxVm>();
        // A product or tool row gets a fresh model each time one is resolved.
        services.AddTransient<ProductVm>();
        services.AddTransient<ToolVm>();
        services.AddSingleton<IViewLocator, ViewLocatorViaServiceProvider>();

        // OperatingSystem.IsWindows is the check that keeps WPF-only registrations off other
        // systems.
        if (OperatingSystem.IsWindows())
        {
            AddViews(services);
        }

        return services;
    }

    private static void AddViews(IServiceCollection services)
    {
        services.AddSingleton<MainWindow>();
        // Resolves the MainWindow singleton itself, so closing through IClosable acts on the tray
        // window instead of a new one.
        services.AddSingleton<View.Abstractions.IClosable>(provider => provider.GetRequiredService<MainWindow>());
        services.AddSingleton<IWindowDisplay, WindowDisplay>();
        // Each request for a host window creates a new one.
        services.AddTransient<HostWindow>();
        services.AddTransient<Auth>();
        services.AddTransient<UpdaterBox>();
        services.AddTransient<ReleaseProductsBox>();
        services.AddTransient<ReleaseCandidateProductsBox>();
        services.AddTransient<Product>();
        services.AddTransient<Tool>();
        services.AddTransient<SettingControl>();
        services.AddTransient<ManageControl>();
    }
}
