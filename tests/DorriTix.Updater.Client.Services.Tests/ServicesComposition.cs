using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Authorization;
using DorriTix.Updater.Client.Services.Extensions;
using DorriTix.Updater.Client.Services.Models.Options;
using JalmeTra.Updater.Sdk;
using JalmeTra.Updater.Tests.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace DorriTix.Updater.Client.Services.Tests;

/// <summary>
/// The services joined as the client joins them, against the stand-in server, with doubles for the
/// registry and the installer.
/// </summary>
internal static class ServicesComposition
{
    public static ServiceProvider Compose(ServerFixture server, RegeditDouble regedit)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["WebAppServer:ServerUrl"] = server.Address.ToString(),
            ["Authorization:LoginPath"] = "connect/login",
            ["Authorization:TokenPath"] = "connect/token",
            ["Authorization:RefreshPath"] = "connect/refresh",
            ["Updater:DueTime"] = "0",
            ["Updater:Period"] = "3600",
            ["Updater:Url"] = server.Address + "updates/feed.xml",
            ["UpdateInterval"] = "3600"
        }).Build();

        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.Configure<AuthorizationOption>(configuration.GetSection(AuthorizationOption.Authorization));
        services.Configure<UpdaterOption>(configuration.GetSection(UpdaterOption.Updater));
        services.AddSingleton<ILogger>(new LoggerConfiguration().CreateLogger());
        services.AddServices();
        services.AddSingleton<IToolsRegedit>(regedit);
        services.AddSingleton<IToolsInstaller>(new InstallerDouble(regedit));
        services.AddSingleton<TokenRefresher>();
        services.AddSingleton<TokenService>();
        services.AddHttpClient("TokenService", c => c.BaseAddress = server.Address);
        services.AddHttpClient("TokenRefresher", c => c.BaseAddress = server.Address);
        services.AddHttpClient<ToolsApi>(c => c.BaseAddress = server.Address)
            .AddHttpMessageHandler(provider => new BearerHandler(provider.GetRequiredService<TokenRefresher>()));
        return services.BuildServiceProvider();
    }

    private class BearerHandler(TokenRefresher refresher) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = new("Bearer", refresher.GetToken());
            return base.SendAsync(request, cancellationToken);
        }
    }
}
