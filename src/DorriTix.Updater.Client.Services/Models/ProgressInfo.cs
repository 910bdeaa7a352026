using JalmeTra.Updater.Sdk.Events;

namespace DorriTix.Updater.Client.Services.Models;

/// <summary>
/// The download progress of one tool's package, shown as one line of text.
/// </summary>
public class ProgressInfo
{
    public string Name { get; init; }

    public ProgressChangedEventArgs ProgressChangedEventArgs { get; init; }

    public override string ToString()
    {
        var progress = ProgressChangedEventArgs;
        return progress.ProgressPercentage is { } percentage
            ? $"{Name}: загружено {percentage:0}%"
            : $"{Name}: загружено {progress.TotalBytesDownloaded} байт";
    }
}
