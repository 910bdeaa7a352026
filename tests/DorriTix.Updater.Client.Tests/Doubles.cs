using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using DorriTix.Updater.Client.Services.Abstractions;
using JalmeTra.Updater.Dto.Enums;
using Notifications.Wpf.Core.Controls;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorriTix.Updater.Client.Tests;

/// <summary>
/// The registry as a dictionary of installed tools and their versions.
/// </summary>
public class RegeditDouble : IToolsRegedit
{
    public Dictionary<string, Version> Installed { get; } = [];

    public bool CheckInstallTool(string name, string version = null) =>
        Installed.TryGetValue(name, out var installed) && (version is null || installed.ToString() == version);

    public string GetUninstallToolPathExe(string name) =>
        Installed.TryGetValue(name, out var version) ? Path.Combine(Path.GetTempPath(), $"unins_{name}_{version}.exe") : null!;

    public Version GetInstallToolVersion(string name) =>
        Installed.TryGetValue(name, out var version) ? version : throw new InvalidOperationException(name);

    public void SetInstallToolVersion(string name, Version version) => Installed[name] = version;
}

/// <summary>
/// The installer process: a package "Name_1.2.0.exe" installs Name 1.2.0, an uninstaller
/// "unins_Name_1.2.0.exe" removes Name.
/// </summary>
public class InstallerDouble(RegeditDouble regedit) : IToolsInstaller
{
    public List<string> Installed { get; } = [];

    public Task Install(string installPackagePath)
    {
        var parts = Path.GetFileNameWithoutExtension(installPackagePath).Split('_');
        Installed.Add(installPackagePath);
        regedit.Installed[parts[0]] = Version.Parse(parts[1]);
        return Task.CompletedTask;
    }

    public Task Uninstall(string uninstallPackagePath)
    {
        regedit.Installed.Remove(Path.GetFileNameWithoutExtension(uninstallPackagePath).Split('_')[1]);
        return Task.CompletedTask;
    }
}

/// <summary>
/// The notice windows: each notice is kept as its text, with whether a repeat is to be ignored.
/// </summary>
public class NotificationDouble : IApplicationNotification
{
    public List<(string Message, bool IgnoreSameMessages)> Shown { get; } = [];

    public void SetAreaPosition(NotificationPosition position) { }
    public void ShowInfo(string message, TimeSpan? expirationTime = null, bool ignoreSameMessages = false) => Shown.Add((message, ignoreSameMessages));
    public void ShowInfo(string message, Action okClick, TimeSpan? expirationTime = null) => Shown.Add((message, false));
    public void ShowInfo(Guid guid, string message, TimeSpan? expirationTime = null) => Shown.Add((message, false));
    public void ShowSuccess(string data) => Shown.Add((data, false));
    public void ShowWarning(string data) => Shown.Add((data, false));
    public void ShowError(string data) => Shown.Add((data, false));
    public Task Close(Guid guid) => Task.CompletedTask;
    public Task CloseAll() => Task.CompletedTask;
}

/// <summary>
/// The host programs: those in Running run until the test says they exited.
/// </summary>
public class ProcessesDouble : IProcessesObserver
{
    private readonly Subject<AppType> _exited = new();

    public HashSet<AppType> Running { get; } = [];
    public IObservable<AppType> SpecifiedProcessesExited => _exited;
    public void InitializeProcessesObserving() { }
    public bool IsProcessRunning(AppType appType) => Running.Contains(appType);
    public bool IsExitWatched => _exited.HasObservers;

    public void Exit(AppType appType)
    {
        Running.Remove(appType);
        _exited.OnNext(appType);
    }

    public void Dispose() => _exited.Dispose();
}

internal static class TestEnvironment
{
    /// <summary>
    /// The user's data and settings folders (token cache, package cache, add-in folders) go to a
    /// temporary folder of this run.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryUserFolders()
    {
        var home = Directory.CreateTempSubdirectory("updater-tests").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(home, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, "config")).FullName);
    }
}
