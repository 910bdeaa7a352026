/*
 * Tests the client's services, built by TestClient with doubles for the registry, installer,
 * process watcher and notices, against one in-process server that ServerFixture starts for the
 * whole class. Most facts first sign in through the server's login link code, then take a service
 * from the provider, drive it, and check what it publishes or what the server now holds. A few
 * facts build a service directly (TokenRefresher, ApplicationSetting, ToolsLocalObserver,
 * ProcessesObserver) to test it alone. Server data, the settings file, the token cache and the
 * package cache outlive a single fact, so each fact uses its own add-in names and clears or
 * rewrites what it reads.
 */
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using DorriTix.Updater.Client.Services;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Authorization;
using DorriTix.Updater.Client.Services.Enums;
using DorriTix.Updater.Client.Services.Models;
using DorriTix.Updater.Client.Services.Models.Options;
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Enums;
using JalmeTra.Updater.Dto.Products;
using JalmeTra.Updater.Dto.Roles;
using JalmeTra.Updater.Dto.Versions;
using JalmeTra.Updater.Sdk;
using JalmeTra.Updater.Sdk.Enums;
using JalmeTra.Updater.Tests.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;

namespace DorriTix.Updater.Client.Tests;

/// <summary>
/// One ServerFixture serves every fact here, so products, add-ins and roles added by one fact are
/// still on the server in later ones.
/// </summary>
public class ServicesTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    /// <summary>
    /// xUnit makes a new class instance for each fact, so each fact gets fresh doubles and a
    /// registry with no entries.
    /// </summary>
    private readonly TestClient _client = new(server);

    [Fact]
    public async Task SignIn_FromLinkCode_CachesToken_RefreshesFromCache_AndReadsRolesOfTokenEmail()
    {
        var admin = await AdminApi();
        // The role goes on before the sign-in so that the roles read at the end include it; RoleId
        // reuses the role if the server already has it.
        await admin.Users.AddRoleToUser("tester@example.org", await ServerFixture.RoleId(admin, "Tester"));

        await using var first = _client.Compose();
        // AuthorizeClient takes the whole link the login page returned, not only its code.
        await first.GetRequiredService<TokenService>().AuthorizeClient(await server.LoginLink("tester@example.org"));
        var token = first.GetRequiredService<TokenRefresher>().GetToken();

        await using var restarted = _client.Compose();
        var refresher = restarted.GetRequiredService<TokenRefresher>();
        // A provider composed after the first reports the same token before any sign-in, so the
        // token comes from the cache the first sign-in wrote.
        Assert.Equal(token, refresher.GetToken());
        Assert.True(await restarted.GetRequiredService<TokenService>().TryAuthorizeFromCache());
        // A true result followed by a different token shows the cached token was exchanged for a
        // new one rather than reused.
        Assert.NotEqual(token, refresher.GetToken());

        var roles = restarted.GetRequiredService<IUserRoleManager>();
        // Roles are read for the email inside the token; only Tester was given, so Admin stays
        // false.
        await roles.InitializeUserQualification();
        Assert.True(roles.IsCurrentUserTester());
        Assert.False(roles.IsCurrentUserAdmin());
    }

    [Fact]
    public async Task TokenRefresher_RefreshesAgain_AfterAFailedRefresh()
    {
        // The server's JSON token response is turned into the TokenData the refresher works with.
        var token = (await server.Token("viewer@example.org")).ToObject<TokenData>()!;
        // The first refresh meets a missing page, the next one the server.
        var factory = new ClientsInTurn(new Uri(server.Address, "missing/"), server.Address);
        // The three paths are relative, so each request goes to whichever base address the
        // factory's current client has.
        using var refresher = new TokenRefresher(Options.Create(new AuthorizationOption
            { LoginPath = "connect/login", TokenPath = "connect/token", RefreshPath = "connect/refresh" }), factory);

        // An ExpiresIn of 1 makes the next refresh due at once rather than after a real token
        // lifetime.
        token.ExpiresIn = 1;
        refresher.Use(token);

        // SpinUntil returns false after 10 seconds without a change, which fails the test.
        Assert.True(SpinWait.SpinUntil(() => refresher.GetToken() != token.AccessToken, TimeSpan.FromSeconds(10)));
        // Created is 2 only if a second client was made after the refresh against missing/ failed;
        // that second client points at the server.
        Assert.Equal(2, factory.Created);
    }

    [Fact]
    public async Task Polling_BuildsToolInfo_WithProductLinks_AndVersionsNewestFirst()
    {
        var admin = await AdminApi();
        await admin.Products.Add(new CreateUpdateProductDto { Name = "Bars", WebSite = "https://bars.example", Telegram = "https://t.me/bars" });
        var addin = (await admin.Addins.Add(new CreateUpdateAddinDto { Name = "Rebar", Title = "Арматура", Description = "d", Product = "Bars" }, ServerFixture.NewFile("i.png", [1]))).Id;
        await admin.Addins.UploadVersion(addin, new CreateUpdateVersionDto { Number = "1.0.0", ReleaseNotes = "r", Type = VersionType.Release }, ServerFixture.NewFile("Rebar_1.0.0.exe", [1]));
        // Versions: 1.0.0 is a Release and 1.1.0 a ReleaseCandidate, which the assertions below
        // map to MasterVersion and DevelopVersion.
        await admin.Addins.UploadVersion(addin, new CreateUpdateVersionDto { Number = "1.1.0", ReleaseNotes = "rc", Type = VersionType.ReleaseCandidate }, ServerFixture.NewFile("Rebar_1.1.0.exe", [2]));
        await using var services = await _client.SignedIn("viewer@example.org");
        var observer = services.GetRequiredService<IToolsRemoteObserver>();
        // The wait for the first list is set up before polling starts so that list cannot be
        // missed; Timeout faults the task after 10 seconds.
        var tools = observer.ToolsRequested.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

        observer.InitializeRemoteToolsObserving(services.GetRequiredService<IConfiguration>());

        var tool = (await tools).Single(t => t.Name == "Rebar");
        Assert.Equal(new ProductInfo("Bars", "https://bars.example", "https://t.me/bars"), tool.ProductInfo);
        Assert.Equal(ToolType.Cmd, tool.ToolType);
        // Versions come newest first: 1.1.0 before 1.0.0, although 1.0.0 was uploaded first.
        Assert.Equal(["1.1.0", "1.0.0"], tool.Versions.Select(v => v.ToString()));
        // Master is the Release upload, Develop the release candidate, and the actual version
        // matches Develop.
        Assert.Equal((new Version(1, 1, 0), new Version(1, 0, 0), new Version(1, 1, 0)), (tool.ActualVersion!.Version, tool.MasterVersion, tool.DevelopVersion));
        Assert.Equal(2, tool.VersionCount);
    }

    [Fact]
    public async Task Polling_GoesOn_AfterAFailedPoll()
    {
        // No cached token: the polls are refused until the sign-in.
        TestClient.ForgetCachedToken();
        // Composed without a sign-in, and the cache was just deleted, so the polls below have no
        // token.
        await using var services = _client.Compose();
        var observer = services.GetRequiredService<IToolsRemoteObserver>();
        var tools = observer.ToolsRequested.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

        // UpdateInterval comes from this in-memory configuration instead of the client's own.
        observer.InitializeRemoteToolsObserving(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["UpdateInterval"] = "1" }).Build());
        // The delay gives polls time to run and be refused before the sign-in.
        await Task.Delay(500);
        await services.GetRequiredService<TokenService>().AuthorizeClient(await server.LoginLink("viewer@example.org"));

        // A list arriving at all shows polling kept going after the refused polls; if it doesn't
        // arrive within 10 seconds the task faults.
        await tools;
    }

    [Fact]
    public async Task ApiManager_GivesAndTakesRole_FailsOnUnknownRole()
    {
        // Makes sure an Admin role exists on the server, adding it if no earlier fact did.
        await ServerFixture.RoleId(await AdminApi(), "Admin");
        await using var services = await _client.SignedIn("manager@example.org");
        var api = services.GetRequiredService<IApiManager>();

        await api.AddRolesToUsers(["staff@example.org"], "Admin");
        Assert.Equal([Role.Admin], await api.GetUserRoles("staff@example.org"));
        await api.RemoveRoleFromUsers(["staff@example.org"], "Admin");
        // After removal the user has no roles left, since Admin was the only one given.
        Assert.Empty(await api.GetUserRoles("staff@example.org"));

        // A role name the server does not have ends in a plain Exception carrying the message
        // checked below.
        var error = await Assert.ThrowsAsync<Exception>(() => api.AddRolesToUsers(["staff@example.org"], "Nobody"));
        Assert.Equal("Роль не найдена", error.Message);
    }

    [Fact]
    public async Task ToolsManager_DownloadsIntoCache_FindsIt_SizesAndClearsIt()
    {
        var admin = await AdminApi();
        var addin = (await admin.Addins.Add(new CreateUpdateAddinDto { Name = "Pack", Title = "t", Description = "d" }, ServerFixture.NewFile("i.png", [1]))).Id;
        // The package is 3000 zero bytes, the size the cache must report after download.
        await admin.Addins.UploadVersion(addin, new CreateUpdateVersionDto { Number = "2.0.0", ReleaseNotes = "r" }, ServerFixture.NewFile("Pack_2.0.0.exe", new byte[3000]));
        await using var services = await _client.SignedIn("viewer@example.org");
        var manager = services.GetRequiredService<IToolsManager>();
        // The package cache folder is shared by the whole run, so it is emptied first to make the
        // lookup and size checks below depend on this fact only.
        manager.ClearPackageCache();
        var progress = new List<ProgressInfo>();
        manager.ProgressChanged.Subscribe(progress.Add);
        Assert.Null(manager.GetExistPackage("2.0.0", "Pack"));

        // The download is asked for by the id of the add-in's actual version, 2.0.0.
        var path = await manager.DownloadPackage((await admin.Addins.GetActualVersion(addin)).Id, "Pack");

        Assert.Equal("Pack_2.0.0.exe", Path.GetFileName(path));
        // The last progress step reports 100% under the add-in name.
        Assert.Equal("Pack: загружено 100%", progress[^1].ToString());
        // The lookup uses the lower-case name "pack" and still finds the package saved as
        // Pack_2.0.0.exe, so name case does not matter there.
        Assert.Equal(path, manager.GetExistPackage("2.0.0", "pack"));
        Assert.Equal(3000, manager.GetPackageCacheSize());
        manager.ClearPackageCache();
        Assert.Equal(0, manager.GetPackageCacheSize());
        Assert.Null(manager.GetExistPackage("2.0.0", "Pack"));
    }

    [Fact]
    public async Task ToolsManager_RefusesFileNameLeadingOutOfCache()
    {
        var admin = await AdminApi();
        var addin = (await admin.Addins.Add(new CreateUpdateAddinDto { Name = "Evil", Title = "t", Description = "d" }, ServerFixture.NewFile("i.png", [1]))).Id;
        var client = await server.SignedInClient("root@example.org");
        // The form is built by hand so the stored file name is "../Evil_1.0.0.exe" exactly as
        // sent, with its parent-folder segment.
        var form = new MultipartFormDataContent
        {
            { new StringContent("1.0.0"), "Number" }, { new StringContent("r"), "ReleaseNotes" }, { new StringContent("Release"), "Type" },
            { new ByteArrayContent([1]), "file", "../Evil_1.0.0.exe" }
        };
        (await client.PostAsync($"v1/Addins/{addin}/versions", form)).EnsureSuccessStatusCode();
        await using var services = await _client.SignedIn("viewer@example.org");
        var manager = services.GetRequiredService<IToolsManager>();
        manager.GetExistPackage("1.0.0", "Evil");

        // The download must fail with InvalidOperationException and this message, not write a file
        // outside the package cache.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            manager.DownloadPackage(admin.Addins.GetActualVersion(addin).Result.Id, "Evil"));
        Assert.Equal("Недопустимое имя файла пакета.", error.Message);
    }

    [Fact]
    public void ApplicationSetting_KeepsKeysItDoesNotMap()
    {
        // The file holds a Window key that the setting does not map, next to the keys it does.
        File.WriteAllText(TestClient.SettingsPath, """{"AutoUpdate":false,"ShowNotification":true,"NotificationPosition":"TopLeft","Window":{"Width":640}}""");
        using var setting = new ApplicationSetting();
        var changes = new List<CustomSetting>();
        setting.ValueChanged.Subscribe(changes.Add);

        setting.AddOrUpdate("AutoUpdate", true);
        // NotificationPosition is given as text and must come out as the enum value checked below.
        setting.AddOrUpdate("NotificationPosition", "BottomRight");

        Assert.True(setting.Value.AutoUpdate);
        Assert.Equal(Notifications.Wpf.Core.Controls.NotificationPosition.BottomRight, changes[^1].NotificationPosition);
        var file = JObject.Parse(File.ReadAllText(TestClient.SettingsPath));
        // The unmapped Window.Width survives the rewrite made by AddOrUpdate.
        Assert.Equal(640, (int)file["Window"]!["Width"]!);
        Assert.True((bool)file["AutoUpdate"]!);
    }

    [Fact]
    public void LocalObserver_WaitingFlag_StaysOnWhileAnyToolWaits()
    {
        var observer = new ToolsLocalObserver();
        var flags = new List<bool>();
        observer.PreparationToolInstalled.Subscribe(flags.Add);

        // Five calls give four flags, and the only false comes last, after both A and B are
        // removed, so the flag stays true while one tool still waits.
        observer.SetToolInstalled("A");
        observer.SetToolInstalled("A");
        observer.SetToolInstalled("B");
        observer.DeleteToolInstalled("A");
        observer.DeleteToolInstalled("B");

        Assert.Equal([true, true, true, false], flags);
    }

    [Fact]
    public async Task ApplicationUpdater_PublishesReleased_ForNewerFeedVersion()
    {
        File.WriteAllText(Path.Combine(server.UpdatesFolder, "feed.xml"), "<item><version>99.0.0.0</version><url>Setup.exe</url></item>");
        var program = Assembly.GetEntryAssembly()!.GetName();
        // The registry entry uses the running test program's name, so the updater compares the
        // feed against 1.0.0.0.
        _client.Regedit.SetInstallToolVersion(program.Name!, new Version(1, 0, 0, 0));
        await using var services = _client.Compose();
        var updater = services.GetRequiredService<IApplicationUpdater>();

        // Compose sets Updater:DueTime to 0, so the first check needs no long wait.
        updater.Start();

        Assert.True(await updater.Released.FirstAsync().Timeout(TimeSpan.FromSeconds(10)));
        // The running program's version is recorded under its name.
        Assert.Equal(program.Version, _client.Regedit.Installed[program.Name!]);
    }

    [Fact]
    public async Task ProcessesObserver_ReportsNavisworksExit()
    {
        // A copy of the system's sleep program runs under Navisworks' process name.
        var sleep = Environment.GetEnvironmentVariable("PATH")!.Split(':').Select(d => Path.Combine(d, "sleep")).First(File.Exists);
        // The copy's file name, Roamer, becomes the process name the observer looks for.
        var roamer = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Roamer");
        File.Copy(sleep, roamer);
        using var process = Process.Start(roamer, "60");
        using var observer = new ProcessesObserver();
        // The wait for the exit is set up before observing starts, so an early exit is not missed.
        var exited = observer.SpecifiedProcessesExited.Where(a => a == AppType.Navisworks).FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

        observer.InitializeProcessesObserving();
        // Killing only after the observer sees the process running makes sure it reports an exit
        // and not a process it never saw.
        Assert.True(SpinWait.SpinUntil(() => observer.IsProcessRunning(AppType.Navisworks), TimeSpan.FromSeconds(10)));
        process.Kill();

        await exited;
    }

    /// <summary>
    /// Each call runs the whole login again and wraps a new token in a new ToolsApi.
    /// </summary>
    private Task<ToolsApi> AdminApi() => server.SignedInApi("root@example.org");

    /// <summary>Clients of the given addresses in turn, the last one from then on.</summary>
    private sealed class ClientsInTurn(params Uri[] addresses) : IHttpClientFactory
    {
        /// <summary>
        /// Counts the clients made, and picks the next address.
        /// </summary>
        public int Created { get; private set; }

        /// <summary>
        /// Math.Min keeps the index in range: with two addresses, calls 0, 1 and 2 use indexes 0, 1
        /// and 1.
        /// </summary>
        public HttpClient CreateClient(string name) => new() { BaseAddress = addresses[Math.Min(Created++, addresses.Length - 1)] };
    }
}
