// Stand-in for the AutoUpdater.NET package (not served here): only what this program calls.
namespace AutoUpdaterDotNET;

/// <summary>
/// The result of one check of the feed.
/// </summary>
public class UpdateInfoEventArgs : EventArgs
{
    public Exception? Error { get; init; }

    public bool IsUpdateAvailable { get; init; }

    /// <summary>The feed's version.</summary>
    public string? CurrentVersion { get; init; }

    public Version? InstalledVersion { get; init; }

    /// <summary>The installer's address.</summary>
    public string? DownloadURL { get; init; }
}
