using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Roles;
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

    /// <summary>The token response for the email's login code, as the client receives it.</summary>
    public async Task<JObject> Token(string email)
    {
        var code = Regex.Match(await LoginLink(email), "code=([^&]+)").Groups[1].Value;
        return JObject.Parse(await new HttpClient { BaseAddress = Address }.GetStringAsync("connect/token?code=" + code));
    }

    private async Task<string> AccessToken(string email) => (string)(await Token(email))["access_token"]!;

    /// <summary>A client of the server that sends the email's access token.</summary>
    public async Task<HttpClient> SignedInClient(string email)
    {
        var client = new HttpClient { BaseAddress = Address };
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await AccessToken(email));
        return client;
    }

    public async Task<ToolsApi> SignedInApi(string email) => new(await SignedInClient(email));

    /// <summary>The role's id; the role is added when the server lacks it.</summary>
    public static async Task<long> RoleId(ToolsApi api, string name)
    {
        var role = (await api.Roles.Get(new SearchDataQueryDto { Search = name })).FirstOrDefault();
        return role?.Id ?? (await api.Roles.Add(new CreateUpdateRoleDto { Name = name })).Id;
    }

    /// <summary>A new file of that name, alone in a temporary folder.</summary>
    public static string NewFile(string name, byte[] bytes)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }
}
