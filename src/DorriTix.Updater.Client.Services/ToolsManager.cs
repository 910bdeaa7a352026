/*
 * Keeps a local package cache under the user's local application data folder. It finds cached
 * packages by name and version. It downloads a version through the ToolsApi taken from the service
 * provider and writes the file into the cache. It reports download progress on ProgressChanged,
 * tagged with the plugin name. It also measures or deletes the cache.
 */
using System.IO;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Extensions;
using JalmeTra.Updater.Sdk;
using System.Reactive.Subjects;
using JalmeTra.Updater.Sdk.Events;
using DorriTix.Updater.Client.Services.Models;

namespace DorriTix.Updater.Client.Services;

public class ToolsManager : IToolsManager
{
    private readonly string _packagesDistribution;
    private readonly IServiceProvider _serviceProvider;

    public ToolsManager(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;

        // Spaces in the product name become underscores, e.g. "My Product" gives
        // <LocalAppData>\My_Product\Distributions.
        _packagesDistribution = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Constants.ProductName.Replace(" ", "_"),
            "Distributions");
    }

    public Subject<ProgressInfo> ProgressChanged { get; } = new();

    /// <inheritdoc />
    public string? GetExistPackage(string version, string pluginName)
    {
        if (!Directory.Exists(_packagesDistribution))
            Directory.CreateDirectory(_packagesDistribution);

        return Directory.GetFiles(_packagesDistribution)
            .FirstOrDefault(f =>
            {
                // A file matches when its name without extension, split on '_', has both the
                // plugin name and the version as whole parts, ignoring case; "Tool_1.2.0.exe"
                // matches "tool" with "1.2.0" but not with "1.2". The first match in listing order
                // is returned, or null.
                var subNames = Path.GetFileNameWithoutExtension(f).Split('_');
                return subNames.Any(p => p.Equals(pluginName, StringComparison.OrdinalIgnoreCase))
                       && subNames.Any(p => p.Equals(version, StringComparison.OrdinalIgnoreCase));
            });
    }

    /// <inheritdoc />
    public async Task<string> DownloadPackage(long versionId, string pluginName, CancellationToken cancellationToken = default)
    {
        var file = await DownloadFile(versionId, pluginName, cancellationToken);
        return await SaveFile(file);
    }

    /// <inheritdoc />
    public long GetPackageCacheSize()
    {
        try
        {
            if (!Directory.Exists(_packagesDistribution))
                return 0;

            return Directory.GetFiles(_packagesDistribution)
                .Select(f => new FileInfo(f))
                .Sum(f => f.Length);
        }
        catch
        {
            // Any IO failure, such as a file removed between listing and measuring, reports 0
            // instead of throwing.
            return 0;
        }
    }

    /// <inheritdoc />
    public void ClearPackageCache()
    {
        try
        {
            Directory.Delete(_packagesDistribution, true);
        }
        catch
        {
            // ignored
        }
    }

    private Task<string> SaveFile(FileData fileData)
    {
        return Task.Run(() =>
        {
            var distributionPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_packagesDistribution));
            var filePath = Path.GetFullPath(Path.Combine(distributionPath, fileData.FileName));

            // Accepts only a name that resolves directly inside the cache folder; "..\x.exe" or
            // "sub\x.exe" resolves elsewhere and is rejected before anything is written.
            if (!string.Equals(Path.GetDirectoryName(filePath), distributionPath, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Недопустимое имя файла пакета.");

            File.WriteAllBytes(filePath, fileData.Bytes);

            return filePath;
        });
    }

    private Task<FileData> DownloadFile(long versionId, string pluginName, CancellationToken cancellationToken)
    {
        var versions = _serviceProvider.GetServiceOrThrow<ToolsApi>().Versions;

        // Each progress event from the versions client is published again with the plugin name, so
        // subscribers can tell which package it belongs to.
        versions.ProgressChanged += (_, args) =>
        {
            ProgressChanged.OnNext(new ProgressInfo
            {
                Name = pluginName,
                ProgressChangedEventArgs = args
            });
        };

        return versions.DownloadPackage(versionId, cancellationToken);
    }
}
