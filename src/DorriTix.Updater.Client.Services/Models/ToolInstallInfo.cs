namespace DorriTix.Updater.Client.Services.Models;

/// <summary>
/// A tool installed on this machine; the actual version is the server's, where it is known.
/// </summary>
public record ToolInstallInfo(string Name, VersionInfo InstalledVersion, VersionInfo? ActualVersion);
