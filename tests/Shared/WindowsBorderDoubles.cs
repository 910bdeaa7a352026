using System.Runtime.CompilerServices;
using DorriTix.Updater.Client.Services.Abstractions;

namespace JalmeTra.Updater.Tests.Shared;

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
