/*
 * Runs the client's view models end to end against the server: each test seeds tools through an
 * admin API, sets the fake registry, process list and installer on its TestClient, composes or
 * signs in the client's services, then waits for the view models to catch up. AddTool creates the
 * product if it is missing, an add-in with an icon, and one or two uploaded versions. ToolOnTab
 * and Until poll under a ten-second limit because the lists fill asynchronously. One ServerFixture
 * serves the whole class, so each test uses its own tool names to keep their server data apart.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using DorriTix.Updater.Client.Abstractions;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Authorization;
using DorriTix.Updater.Client.Services.Enums;
using DorriTix.Updater.Client.ViewModels;
using H.Pipes;
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Enums;
using JalmeTra.Updater.Dto.Products;
using JalmeTra.Updater.Dto.Roles;
using JalmeTra.Updater.Dto.Versions;
using JalmeTra.Updater.Sdk;
using JalmeTra.Updater.Sdk.Enums;
using JalmeTra.Updater.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace DorriTix.Updater.Client.Tests;

/// <summary>
/// The client's view models, composed as the program composes them, against the stand-in server.
/// </summary>
public class ClientTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    /// <summary>
    /// One limit for every wait in the class: observable timeouts, Until polling and WaitAsync on
    /// tasks.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets a fresh TestClient while
    /// all of them share the server fixture.
    /// </summary>
    private readonly TestClient _client = new(server);

    [Fact]
    public async Task Host_ShowsSignIn_ThenAfterSignInFromLink_ReleaseBoxListsServerTools()
    {
        await AddTool("HostTool", "1.0.0", VersionType.Release);
        // With no cached token, the cache-based sign-in below has nothing to use, and the host is
        // expected to stay on the sign-in view model.
        TestClient.ForgetCachedToken();

        await using var services = _client.Compose();
        var host = services.GetRequiredService<HostVm>();
        var auth = services.GetRequiredService<AuthVm>();

        // The cache result is pushed into Authorized by hand, because the test, not a running
        // program, drives the start-up sequence.
        auth.Authorized.OnNext(await services.GetRequiredService<TokenService>().TryAuthorizeFromCache());
        Assert.Same(auth, host.CurrentViewModel);

        // Exchanges a server login link for tokens, then reports success so that the host swaps to
        // the updater box.
        await services.GetRequiredService<TokenService>().AuthorizeClient(await server.LoginLink("user@example.org"));
        auth.Authorized.OnNext(true);
        var box = Assert.IsType<UpdaterBoxVm>(host.CurrentViewModel);
        // Tab 0 is the release tab. A tool that is not installed locally but has a release version
        // should be AvailableForInstall, with that version selected.
        var tool = await ToolOnTab(box, 0, "HostTool");
        Assert.Equal((AppState.AvailableForInstall, "1.0.0"), (tool.AppState, tool.SelectedVersion!.ToString()));
    }

    [Fact]
    public async Task Boxes_ListEachToolOnItsTab_InItsState()
    {
        // "Both" has a release and a newer release candidate, "TestOnly" is external with only a
        // candidate, and "Current" has only a hotfix.
        await AddTool("Both", "1.0.0", VersionType.Release, ("1.1.0", VersionType.ReleaseCandidate));
        await AddTool("TestOnly", "0.9.0", VersionType.ReleaseCandidate, external: true);
        await AddTool("Current", "2.0.0", VersionType.Hotfix);
        var admin = await server.SignedInApi("root@example.org");
        // The test expects a user with the Tester role to see a second, release-candidate box.
        await admin.Users.AddRoleToUser("tester@example.org", await ServerFixture.RoleId(admin, "Tester"));
        // Registry entries mark these tools as installed locally at the given versions.
        _client.Regedit.Installed["Both"] = new Version(1, 0, 0);
        _client.Regedit.Installed["Current"] = new Version(2, 0, 0);

        await using var services = await _client.SignedIn("tester@example.org");
        var box = services.GetRequiredService<UpdaterBoxVm>();
        // Waiting for a tool on each tab makes sure both boxes have filled before the assertions
        // read them.
        await ToolOnTab(box, 1, "TestOnly");
        await ToolOnTab(box, 0, "Current");

        Assert.Equal([ProductState.Release, ProductState.ReleaseCandidate], box.ProductBoxes.Select(b => b.ProductState));
        var release = Tools(box.ProductBoxes[0]).ToDictionary(t => t.Name);
        var test = Tools(box.ProductBoxes[1]).ToDictionary(t => t.Name);
        Assert.Equal(AppState.Installed, release["Both"].AppState);
        Assert.Equal(AppState.Installed, release["Current"].AppState);
        Assert.False(release.ContainsKey("TestOnly"));
        // On the test tab, Both's newest version is the 1.1.0 candidate, above the installed
        // 1.0.0, so it offers an update and is flagged as a test tool. The hotfix-only tool shows
        // on the release tab alone, and the candidate-only tool on the test tab alone.
        Assert.Equal((AppState.AvailableForUpdate, "1.1.0", true), (test["Both"].AppState, test["Both"].ActualVersion!.ToString(), test["Both"].IsTestTool));
        Assert.Equal(AppState.AvailableForInstall, test["TestOnly"].AppState);
        Assert.False(test.ContainsKey("Current"));
    }

    [Fact]
    public async Task Download_InstallsIntoInstalled_ThenDeleteRemovesIt()
    {
        await AddTool("Rebar", "1.0.0", VersionType.Release);
        await using var services = await _client.SignedIn("user@example.org");
        var tool = await ReleaseTool(services, "Rebar");
        var cache = services.GetRequiredService<IToolsManager>();

        // The download goes into the package cache and then to the installer. The next assertion
        // requires that the installer received the very package the cache reports for that
        // version.
        await tool.Download.Execute(tool.SelectedVersion!);

        Assert.Equal((AppState.Installed, "1.0.0"), (tool.AppState, tool.InstalledVersion!.ToString()));
        Assert.Equal(cache.GetExistPackage("1.0.0", "Rebar"), _client.Installer.Installed.Single());

        // Delete takes the installed version. Afterwards the tool falls back to installable, with
        // no installed version.
        await tool.Delete.Execute(tool.InstalledVersion);

        Assert.Equal(AppState.AvailableForInstall, tool.AppState);
        Assert.Null(tool.InstalledVersion);
    }

    [Fact]
    public async Task Download_WhileHostProgramRuns_WaitsUntilItExits()
    {
        await AddTool("Waiter", "1.0.0", VersionType.Release, appType: AppType.Autocad);
        // Marks a program of the tool's host type as running, so the install has to wait for it to
        // exit.
        _client.Processes.Running.Add(AppType.Autocad);
        await using var services = await _client.SignedIn("user@example.org");
        var tool = await ReleaseTool(services, "Waiter");
        var waiting = new List<bool>();
        // Records every value of PreparationToolInstalled. The test expects true when the wait
        // starts and false once the install finishes.
        services.GetRequiredService<IToolsLocalObserver>().PreparationToolInstalled.Subscribe(waiting.Add);

        // Not awaited here, because the download blocks until the simulated exit below.
        var download = tool.Download.Execute(tool.SelectedVersion!).ToTask();
        // The install says it waits before it listens for the exit; an exit sent in between is missed.
        await Until(() => _client.Processes.IsExitWatched);

        // While it waits, the tool's commands are disabled and nothing has been installed.
        Assert.False(tool.IsCanExecute);
        Assert.Empty(_client.Installer.Installed);
        // The exit of a program of a different type must not release the wait.
        _client.Processes.Exit(AppType.Navisworks);
        Assert.False(download.IsCompleted);
        _client.Processes.Exit(AppType.Autocad);
        await download.WaitAsync(Wait);

        Assert.Equal(AppState.Installed, tool.AppState);
        Assert.Equal([true, false], waiting);
        Assert.True(tool.IsCanExecute);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task SilentInstallVersion_NotifiesWhenAutoUpdateOff_InstallsWhenOn(bool autoUpdate)
    {
        // Each case needs its own name because both cases share the server.
        var name = "Silent" + autoUpdate;
        await AddTool(name, "1.0.0", VersionType.Release, ("1.1.0", VersionType.Release));
        _client.Regedit.Installed[name] = new Version(1, 0, 0);

        await using var services = await _client.SignedIn("user@example.org", autoUpdate);
        var tool = await ReleaseTool(services, name);
        // The test treats enabled commands as the end of the update pass that runs at sign-in, and
        // reads state only after that.
        await tool.WhenAnyValue(t => t.IsCanExecute).Where(can => can).FirstAsync().Timeout(Wait);

        // Collects the notices whose message begins with the update prefix.
        var notice = _client.Notification.Shown.Where(n => n.Message.StartsWith("Доступно обновление")).ToList();
        if (autoUpdate)
        {
            // With auto-update on, 1.1.0 is installed, the registry shows it, and no update notice
            // appears.
            Assert.Equal((AppState.Installed, new Version(1, 1, 0)), (tool.AppState, _client.Regedit.Installed[name]));
            Assert.Empty(notice);
        }
        else
        {
            Assert.Equal(AppState.AvailableForUpdate, tool.AppState);
            Assert.Empty(_client.Installer.Installed);
            // With auto-update off, nothing is installed, and exactly one notice names the tool
            // and version 1.1.0.
            Assert.Equal([($"Доступно обновление {name} до версии 1.1.0.", true)], notice);
        }
    }

    [Fact]
    public async Task UpdateAll_UpdatesEveryToolOfProductWithUpdate()
    {
        // Two tools of the same product, each one release behind its newest version.
        await AddTool("First", "1.0.0", VersionType.Release, ("2.0.0", VersionType.Release), product: "Suite");
        await AddTool("Second", "1.0.0", VersionType.Release, ("3.0.0", VersionType.Release), product: "Suite");
        _client.Regedit.Installed["First"] = new Version(1, 0, 0);
        _client.Regedit.Installed["Second"] = new Version(1, 0, 0);
        // The host program runs, so that both tools wait, and neither changes the list while the
        // command walks it.
        _client.Processes.Running.Add(AppType.Revit);
        await using var services = await _client.SignedIn("user@example.org");
        var box = services.GetRequiredService<UpdaterBoxVm>();
        await ToolOnTab(box, 0, "First");
        await ToolOnTab(box, 0, "Second");
        var product = box.ProductBoxes[0].Products.Single(p => p.ProductName == "Suite");
        // The button shows because at least one tool of the product has an update.
        Assert.True(product.ShowUpdateAllButton);

        var updateAll = product.UpdateAll.Execute().ToTask();
        // Both tools disabled at once proves UpdateAll started every install before any of them
        // finished.
        await Until(() => product.Tools.All(t => !t.IsCanExecute));
        // A single exit releases both waiting installs.
        _client.Processes.Exit(AppType.Revit);
        await updateAll.WaitAsync(Wait);

        Assert.All(product.Tools, t => Assert.Equal(AppState.Installed, t.AppState));
        Assert.Equal((new Version(2, 0, 0), new Version(3, 0, 0)), (_client.Regedit.Installed["First"], _client.Regedit.Installed["Second"]));
        // Once every tool is current, the button hides.
        Assert.False(product.ShowUpdateAllButton);
    }

    [Fact]
    public async Task ManageVm_GivesRoleThatServerLists_AndFailsOnEmptyEmailField()
    {
        var admin = await server.SignedInApi("root@example.org");
        // Fetches the Admin role id before the client signs in, so the role that ManageVm is to
        // grant is already known to the server.
        await ServerFixture.RoleId(admin, "Admin");
        await using var services = await _client.SignedIn("root@example.org");
        var manage = services.GetRequiredService<ManageVm>();

        manage.SelectedRole = "Admin";
        // The addresses are separated by a semicolon and a space. Only the second address is
        // checked, which shows the split reached it.
        manage.RoleEmails = "a@example.org; b@example.org";
        await manage.AddRole.Execute();

        Assert.Equal([Role.Admin], await admin.Users.GetUserRoles(new SearchDataQueryDto { Search = "b@example.org" }));
        Assert.Equal("Роль успешно добавлена!", _client.Notification.Shown[^1].Message);

        manage.RoleEmails = "";
        // An empty field is expected to make the command throw the client exception and to show
        // the failure notice as the latest one.
        await Assert.ThrowsAsync<BimLab.Api.Sdk.Exceptions.ClientException>(async () => await manage.AddRole.Execute());
        Assert.Equal("Не удалось добавить роль пользователям!", _client.Notification.Shown[^1].Message);
    }

    [Fact]
    public async Task SettingVm_TogglesReachSettingsFile_ClearCacheEmptiesCache()
    {
        await AddTool("Cached", "1.0.0", VersionType.Release);
        await using var services = await _client.SignedIn("user@example.org");
        var tool = await ReleaseTool(services, "Cached");
        await tool.Download.Execute(tool.SelectedVersion!);
        var setting = services.GetRequiredService<SettingVm>();
        Assert.True(services.GetRequiredService<IToolsManager>().GetPackageCacheSize() > 0);

        // As the view's two-way binding sets them.
        typeof(SettingVm).GetProperty(nameof(SettingVm.IsAutoUpdate))!.SetValue(setting, true);
        typeof(SettingVm).GetProperty(nameof(SettingVm.IsShowNotification))!.SetValue(setting, false);
        // Subscribing starts the command without waiting for it to finish.
        setting.ClearCache.Execute().Subscribe();
        var stored = services.GetRequiredService<IApplicationSetting>();
        // Polls the stored setting until both changes have been saved.
        await Until(() => stored.Value is { AutoUpdate: true, ShowNotification: false });

        // The JSON file on disk must hold the same two values.
        var file = JObject.Parse(File.ReadAllText(TestClient.SettingsPath));
        Assert.Equal((true, false), ((bool)file["AutoUpdate"]!, (bool)file["ShowNotification"]!));
        // The cache size text after clearing, together with the missing package, shows the cache
        // was emptied.
        Assert.Equal("0.00Гб", setting.CacheSize);
        Assert.Null(services.GetRequiredService<IToolsManager>().GetExistPackage("1.0.0", "Cached"));
    }

    [Fact]
    public async Task DuplicateWindowOpenObserver_PipeMessageReachesSubject()
    {
        await using var services = _client.Compose();
        var observer = services.GetRequiredService<IDuplicateWindowOpenObserver>();
        // Subscribes before observing starts so the request cannot be missed. FirstAsync completes
        // on the first value.
        var requested = observer.WindowOpenRequested.FirstAsync().Timeout(Wait).ToTask();
        observer.StartObserving();

        // The open request has to travel through the pipe back to the subject that is awaited
        // above.
        observer.SetOpenRequested();

        await requested;
    }

    [Fact]
    public async Task SignInPipe_ListensAfterStartWithoutCachedToken()
    {
        await using var services = _client.Compose();
        // Resolving HostVm sets up its reaction to Authorized before false is pushed into it.
        services.GetRequiredService<HostVm>();
        services.GetRequiredService<AuthVm>().Authorized.OnNext(false);

        // A client connecting within the wait proves the server listens. The finally block stops
        // the server even if the connection fails.
        AuthCode.StartPipeServer();
        try
        {
            await using var pipe = new PipeClient<string>("BIMToolsBOX.Updater.Pipe.Name");
            await pipe.ConnectAsync(new CancellationTokenSource(Wait).Token);
        }
        finally
        {
            AuthCode.StopPipeServer();
        }
    }

    private static Task<ToolVm> ReleaseTool(IServiceProvider services, string name) =>
        ToolOnTab(services.GetRequiredService<UpdaterBoxVm>(), 0, name);

    /// <summary>
    /// The tool once the box has loaded and its lists show it: they follow on the main scheduler.
    /// </summary>
    private static async Task<ToolVm> ToolOnTab(UpdaterBoxVm box, int tab, string name)
    {
        // First waits for loading to end, then polls, because the list items appear later on the
        // main scheduler.
        await box.WhenAnyValue(b => b.IsToolsLoading).Where(loading => !loading).FirstAsync().Timeout(Wait);
        await Until(() => box.ProductBoxes.Count > tab && Tools(box.ProductBoxes[tab]).Any(t => t.Name == name));
        return Tools(box.ProductBoxes[tab]).Single(t => t.Name == name);
    }

    private static async Task Until(Func<bool> condition)
    {
        // Checks the condition first, so it returns at once if the condition already holds.
        // Otherwise it retries every 20 ms and throws once more than Wait has passed.
        for (var end = DateTime.UtcNow + Wait; !condition(); await Task.Delay(20))
        {
            if (DateTime.UtcNow > end)
            {
                throw new TimeoutException();
            }
        }
    }

    /// <summary>
    /// Flattens every product in a box into one sequence of tools.
    /// </summary>
    private static IEnumerable<ToolVm> Tools(ProductsBoxVmBase box) => box.Products.SelectMany(p => p.Tools);

    private async Task AddTool(string name, string number, VersionType type, (string Number, VersionType Type)? newer = null,
        bool external = false, AppType appType = AppType.Revit, string product = "Tools")
    {
        var admin = await server.SignedInApi("root@example.org");
        // The product is added only when the search finds none, so later tools of the same product
        // reuse it.
        if ((await admin.Products.Get(new SearchDataQueryDto { Search = product })).Count == 0)
        {
            await admin.Products.Add(new CreateUpdateProductDto { Name = product, WebSite = "https://example.org" });
        }

        var id = (await admin.Addins.Add(new CreateUpdateAddinDto
        {
            Name = name, Title = name, Description = "d", IsExternalTool = external, AppType = appType, Product = product
        }, ServerFixture.NewFile("icon.png", [1]))).Id;
        // With a newer version, two uploads happen, the older first; otherwise only the one
        // version is uploaded.
        foreach (var (version, versionType) in newer is { } n ? [(number, type), n] : new[] { (number, type) })
        {
            await admin.Addins.UploadVersion(id, new CreateUpdateVersionDto { Number = version, ReleaseNotes = "n", Type = versionType },
                ServerFixture.NewFile($"{name}_{version}.exe", [1, 2, 3]));
        }
    }
}
