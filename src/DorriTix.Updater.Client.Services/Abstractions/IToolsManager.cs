/*
 * Handles tool packages: finds a cached one by version and plugin name, downloads one by version
 * id with cancellation and progress on ProgressChanged, and measures or clears the cache.
 */
using DorriTix.Updater.Client.Services.Models;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IToolsManager
{
    Subject<ProgressInfo> ProgressChanged { get; }
    string GetExistPackage(string version, string pluginName);
    Task<string> DownloadPackage(long versionId, string pluginName, CancellationToken cancellationToken = default);
    long GetPackageCacheSize();
    void ClearPackageCache();
}
