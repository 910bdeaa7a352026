/*
 * Holds one tool as the client gets it; ToolVm.Initialize copies its texts, AppType, IconUrl,
 * Versions and ActualVersion into that tool's row.
 */
using JalmeTra.Updater.Dto.Enums;
using DorriTix.Updater.Client.Services.Enums;

namespace DorriTix.Updater.Client.Services.Models;

/// <summary>
/// One tool as the server offers it, with its versions, newest first.
/// </summary>
public record ToolInfo
{
    public ToolType ToolType { get; init; }

    public string Name { get; init; }

    public string Title { get; init; }

    public string Description { get; init; }

    public AppType AppType { get; init; }

    /// <summary>
    /// When null, ToolVm counts an installed tool as Installed and never as AvailableForUpdate, and
    /// starts with no version selected.
    /// </summary>
    public VersionInfo? ActualVersion { get; init; }

    public int VersionCount { get; init; }

    public IReadOnlyCollection<VersionInfo> Versions { get; init; }

    public Version? MasterVersion { get; init; }

    public Version? DevelopVersion { get; init; }

    public string IconUrl { get; init; }

    public ProductInfo ProductInfo { get; init; }
}
