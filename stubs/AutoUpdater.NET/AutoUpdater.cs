// Stand-in for the AutoUpdater.NET package (not served here): only what this program calls.
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;

namespace AutoUpdaterDotNET;

public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

/// <summary>
/// Reads a feed (an XML item with version and url), compares its version with the running
/// program's, and downloads and starts the installer on request.
/// </summary>
public static class AutoUpdater
{
    private static readonly HttpClient Client = new();

    public static bool RunUpdateAsAdmin { get; set; } = true;

    public static bool ClearAppDirectory { get; set; }

    public static event CheckForUpdateEventHandler? CheckForUpdateEvent;

    /// <summary>
    /// Checks the feed in the background and raises CheckForUpdateEvent with the result.
    /// </summary>
    public static void Start(string appCast)
    {
        _ = Task.Run(async () => CheckForUpdateEvent?.Invoke(await CheckAsync(appCast)));
    }

    /// <summary>
    /// Downloads the installer into a temporary folder and starts it; true once it started.
    /// </summary>
    public static bool DownloadUpdate(UpdateInfoEventArgs args)
    {
        var address = new Uri(args.DownloadURL!);
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, Path.GetFileName(address.LocalPath));
        File.WriteAllBytes(path, Client.GetByteArrayAsync(address).GetAwaiter().GetResult());
        var startInfo = new ProcessStartInfo(path) { UseShellExecute = true };
        if (RunUpdateAsAdmin)
        {
            startInfo.Verb = "runas";
        }

        return Process.Start(startInfo) is not null;
    }

    private static async Task<UpdateInfoEventArgs> CheckAsync(string appCast)
    {
        var installed = Assembly.GetEntryAssembly()?.GetName().Version;
        try
        {
            var feed = new Uri(appCast);
            var item = XDocument.Parse(await Client.GetStringAsync(feed)).Root!;
            var version = (string?)item.Element("version");
            return new UpdateInfoEventArgs
            {
                CurrentVersion = version,
                InstalledVersion = installed,
                IsUpdateAvailable = Version.TryParse(version, out var remote) && (installed is null || remote > installed),
                DownloadURL = new Uri(feed, (string?)item.Element("url")).AbsoluteUri
            };
        }
        catch (Exception e)
        {
            return new UpdateInfoEventArgs { Error = e, InstalledVersion = installed };
        }
    }
}
