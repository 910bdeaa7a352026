/*
 * Per-version operations by version id: edit metadata, delete, and download the package as
 * FileData, with an event for progress reports.
 */
using JalmeTra.Updater.Dto.Versions;
using JalmeTra.Updater.Sdk.Events;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk;

public interface IVersions
{
	event EventHandler<ProgressChangedEventArgs>? ProgressChanged;

	Task UpdateVersion(long id, CreateUpdateVersionDto data);
	Task DeleteVersion(long id);

	Task<FileData> DownloadPackage(long id, CancellationToken cancellationToken = default);
}
