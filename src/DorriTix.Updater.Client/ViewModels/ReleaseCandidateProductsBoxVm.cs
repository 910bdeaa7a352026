/*
 * Shows command-line and app tools with only their release-candidate versions, and
 * ProductsBoxVmBase marks these tools as test tools.
 */
using DorriTix.Updater.Client.Abstractions;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Enums;
using DorriTix.Updater.Client.Services.Models;
using JalmeTra.Updater.Dto.Versions;

namespace DorriTix.Updater.Client.ViewModels;

public class ReleaseCandidateProductsBoxVm : ProductsBoxVmBase
{
    public override ProductState ProductState => ProductState.ReleaseCandidate;
    
    public ReleaseCandidateProductsBoxVm(IToolsRemoteObserver toolRemoteObserver, IServiceProvider serviceProvider) : base(toolRemoteObserver, serviceProvider)
    {
    }

    protected override Func<VersionInfo, bool> GetToolVersionsFilter() =>
        v => v.VersionType is VersionType.ReleaseCandidate;

    /// <summary>
    /// Any tool type other than Cmd or App is left out of this box.
    /// </summary>
    protected override Func<ToolInfo, bool> GetToolFilter() => t => t.ToolType switch
    {
        ToolType.Cmd => true,
        ToolType.App => true,
        _ => false
    };
}
