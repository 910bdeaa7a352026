using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using JalmeTra.Updater.Sdk;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace JalmeTra.Updater.Tests.Shared;

/// <summary>
/// The stand-in server, in this process on 127.0.0.1 with a free port, and its sign-in.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    private WebApplication _app = null!;

    public Uri Address { get; private set; } = null!;

    /// <summary>The folder of the self-update feed, empty at the start.</summary>
    public string UpdatesFolder { get; } = Directory.CreateTempSubdirectory().FullName;

    public async Task InitializeAsync()
    {
        _app = UpdaterServer.ServerApp.Build(["--urls", "http://127.0.0.1:0", "--UpdatesFolder", UpdatesFolder]);
        await _app.StartAsync();
        var address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        Address = new Uri(address + "/");
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    /// <summary>The code that the login page puts into the client's link.</summary>
    public async Task<string> LoginLink(string email)
    {
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = Address };
        var login = await client.PostAsync("connect/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email }));
        return login.Headers.Location!.OriginalString;
    }

    public async Task<ToolsApi> SignedInApi(string email)
    {
        var client = new HttpClient { BaseAddress = Address };
        var code = Regex.Match(await LoginLink(email), "code=([^&]+)").Groups[1].Value;
        var token = JObject.Parse(await client.GetStringAsync("connect/token?code=" + code));
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]!);
        return new ToolsApi(client);
    }
}
