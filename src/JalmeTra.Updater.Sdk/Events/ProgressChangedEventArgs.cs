/*
 * Progress report for IVersions.ProgressChanged; total size and percentage are nullable, while the
 * downloaded byte count is not.
 */
namespace JalmeTra.Updater.Sdk.Events;

public class ProgressChangedEventArgs
{
	public ProgressChangedEventArgs(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage)
	{
		TotalFileSize = totalFileSize;
		TotalBytesDownloaded = totalBytesDownloaded;
		ProgressPercentage = progressPercentage;
	}

	public long? TotalFileSize { get; }
	public long TotalBytesDownloaded { get; }
	public double? ProgressPercentage { get; }
}
