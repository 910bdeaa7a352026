/*
 * Defines the stable channel. It lists only command-line tools, and of their versions only
 * releases and hotfixes.
 */
using DorriTix.Updater.Client.Abstractions;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Enums;
using DorriTix.Updater.Client.Services.Models;
using JalmeTra.Updater.Dto.Versions;

namespace DorriTix.Updater.Client.ViewModels;

public class ReleaseProductsBoxVm : ProductsBoxVmBase
{
    public override ProductState ProductState => ProductState.Release;
    
    public ReleaseProductsBoxVm(IToolsRemoteObserver toolRemoteObserver, IServiceProvider serviceProvider) : base(toolRemoteObserver, serviceProvider)
    {
    }
    
    /// <summary>
    /// Hotfix versions stay visible on the stable channel alongside releases, so urgent fixes are
    /// listed too.
    /// </summary>
    protected override Func<VersionInfo, bool> GetToolVersionsFilter() => v => v.VersionType switch
    {
        VersionType.Release => true,
        VersionType.Hotfix => true,
        _ => false
    };
    
    /// <summary>
    /// App tools never pass this filter, so they show up only in the release-candidate box, as
    /// listed by that box's own filters.
    /// </summary>
    protected override Func<ToolInfo, bool> GetToolFilter() => t => t.ToolType == ToolType.Cmd;
}
