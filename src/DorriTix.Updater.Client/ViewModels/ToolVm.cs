/*
 * Shows one tool on a tab and drives its install and removal. Initialize copies a ToolInfo into
 * the bound properties, and ReadState then compares the version the scanner finds on disk with the
 * server's actual version to set AppState. Download and Delete run the installer, refresh the
 * state and publish ToolInstalled or ToolUninstalled, so other parts of the program learn of the
 * change. A change of the add-in folder also calls ReadState, once Initialize has set a name.
 */
using System.Reactive.Linq;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Enums;
using DorriTix.Updater.Client.Services.Models;
using JalmeTra.Updater.Dto.Enums;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace DorriTix.Updater.Client.ViewModels;

/// <summary>
/// One tool on one tab: its versions on that tab, what is installed, and the install, update and
/// remove commands.
/// </summary>
public class ToolVm : ReactiveObject
{
    private readonly IToolsScanner _toolsScanner;
    private readonly IToolsManager _toolsManager;
    private readonly IToolsInstaller _toolsInstaller;
    private readonly IToolsRegedit _toolsRegedit;
    private readonly IToolsLocalObserver _toolsLocalObserver;
    private readonly IProcessesObserver _processesObserver;
    private readonly IApplicationNotification _applicationNotification;
    private readonly IApplicationSetting _applicationSetting;
    private readonly ILogger _logger;
    /// <summary>
    /// Set by Initialize; tells which host program's process the install must wait for.
    /// </summary>
    private AppType _appType;

    [Reactive] public string Name { get; private set; }
    [Reactive] public string Title { get; private set; }
    [Reactive] public string Description { get; private set; }
    /// <summary>
    /// The icon's address, which Image.Source takes.
    /// </summary>
    [Reactive] public string IconUrl { get; private set; }
    /// <summary>
    /// Empty until Initialize, so bindings and Contains never meet null.
    /// </summary>
    [Reactive] public IReadOnlyCollection<VersionInfo> Versions { get; private set; } = [];
    [Reactive] public VersionInfo? SelectedVersion { get; set; }
    [Reactive] public VersionInfo? ActualVersion { get; private set; }
    [Reactive] public VersionInfo? InstalledVersion { get; private set; }
    [Reactive] public AppState AppState { get; private set; } = AppState.AvailableForInstall;
    /// <summary>
    /// False while the tool downloads, waits, installs or is removed.
    /// </summary>
    [Reactive] public bool IsCanExecute { get; private set; } = true;
    [Reactive] public bool IsTestTool { get; set; }

    public ReactiveCommand<VersionInfo, Unit> Download { get; }
    public ReactiveCommand<VersionInfo, Unit> Delete { get; }

    public ToolVm(IToolsScanner toolsScanner,
        IToolsManager toolsManager,
        IToolsInstaller toolsInstaller,
        IToolsRegedit toolsRegedit,
        IToolsLocalObserver toolsLocalObserver,
        IProcessesObserver processesObserver,
        IApplicationNotification applicationNotification,
        IApplicationSetting applicationSetting,
        ILogger logger)
    {
        _toolsScanner = toolsScanner;
        _toolsManager = toolsManager;
        _toolsInstaller = toolsInstaller;
        _toolsRegedit = toolsRegedit;
        _toolsLocalObserver = toolsLocalObserver;
        _processesObserver = processesObserver;
        _applicationNotification = applicationNotification;
        _applicationSetting = applicationSetting;
        _logger = logger;

        // Both commands are passed a version; the installer and uninstaller failures are caught
        // inside, so the commands themselves end without error.
        Download = ReactiveCommand.CreateFromTask<VersionInfo>(InstallVersion);
        Delete = ReactiveCommand.CreateFromTask<VersionInfo>(DeleteVersion);

        // A removed add-in folder may mean the tool was removed outside the program.
        toolsLocalObserver.InstallFolderChanged
            .Where(_ => Name is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ReadState());
    }

    /// <summary>
    /// Can run again on the same model when the tab is refreshed.
    /// </summary>
    public void Initialize(ToolInfo toolInfo)
    {
        _appType = toolInfo.AppType;
        Name = toolInfo.Name;
        Title = toolInfo.Title;
        Description = toolInfo.Description;
        IconUrl = toolInfo.IconUrl;
        Versions = toolInfo.Versions;
        ActualVersion = toolInfo.ActualVersion;
        // A choice the user made stays while the tab still lists it.
        if (SelectedVersion is null || !Versions.Contains(SelectedVersion))
        {
            // For example, with no choice yet, or with a chosen version the new list lacks, the
            // selection moves to the actual version.
            SelectedVersion = ActualVersion;
        }

        // Runs after ActualVersion is set, because the state is judged against it.
        ReadState();
    }

    /// <summary>
    /// Installs the version while auto-update is on; otherwise says once, when notices are on, that
    /// it exists.
    /// </summary>
    public void SilentInstallVersion(VersionInfo version)
    {
        // The settings are read on each call, so a change takes effect on the next one.
        var setting = _applicationSetting.Value;
        if (setting.AutoUpdate)
        {
            // Execute returns a cold observable: nothing runs until it is subscribed.
            Download.Execute(version).Subscribe();
        }
        else if (setting.ShowNotification)
        {
            // ignoreSameMessages keeps a repeated notice about the same update from showing again.
            _applicationNotification.ShowInfo($"Доступно обновление {Title} до версии {version}.", ignoreSameMessages: true);
        }
    }

    private async Task InstallVersion(VersionInfo version)
    {
        IsCanExecute = false;
        try
        {
            // A package already on disk for this version is reused; only otherwise is it
            // downloaded.
            var package = _toolsManager.GetExistPackage(version, Name)
                          ?? await _toolsManager.DownloadPackage(version.VersionId, Name);

            // The host program holds the add-in's files: the install waits until it exits.
            if (_processesObserver.IsProcessRunning(_appType))
            {
                // Marks the tool as pending while waiting; the finally clears the mark even if the
                // wait ends with an error.
                _toolsLocalObserver.SetToolInstalled(Name);
                _applicationNotification.ShowInfo($"{Title} будет установлен после закрытия {_appType}.");
                try
                {
                    // Waits for the first exit of a process of this tool's host type.
                    await _processesObserver.SpecifiedProcessesExited.FirstAsync(appType => appType == _appType);
                }
                finally
                {
                    _toolsLocalObserver.DeleteToolInstalled(Name);
                }
            }

            await _toolsInstaller.Install(package);
            // The state is read again before ToolInstalled fires, so this row already shows the
            // new version.
            ReadState();
            _toolsLocalObserver.ToolInstalled.OnNext(new ToolInstallInfo(Name, version, ActualVersion));
            _applicationNotification.ShowSuccess($"{Title} версии {version} установлен.");
        }
        catch (Exception e)
        {
            // Errors are logged and shown, not rethrown; the finally below then enables the
            // buttons again.
            _logger.Error(e, "Не удалось установить {Tool} версии {Version}.", Name, version?.ToString());
            _applicationNotification.ShowError($"Не удалось установить {Title}.");
        }
        finally
        {
            IsCanExecute = true;
        }
    }

    private async Task DeleteVersion(VersionInfo version)
    {
        IsCanExecute = false;
        try
        {
            // The uninstaller's path comes from the registry by tool name; the version argument is
            // used only in the ToolUninstalled event.
            await _toolsInstaller.Uninstall(_toolsRegedit.GetUninstallToolPathExe(Name));
            ReadState();
            _toolsLocalObserver.ToolUninstalled.OnNext(new ToolInstallInfo(Name, version, ActualVersion));
            _applicationNotification.ShowSuccess($"{Title} удалён.");
        }
        catch (Exception e)
        {
            _logger.Error(e, "Не удалось удалить {Tool}.", Name);
            _applicationNotification.ShowError($"Не удалось удалить {Title}.");
        }
        finally
        {
            IsCanExecute = true;
        }
    }

    /// <summary>
    /// Not installed; installed with a newer actual version; or installed.
    /// </summary>
    private void ReadState()
    {
        // With installed 1.0 and actual 1.1, CompareTo is positive and the state is
        // AvailableForUpdate; with installed 1.1 and actual 1.0, or no actual version, it is
        // Installed; with nothing found on disk it is AvailableForInstall.
        InstalledVersion = _toolsScanner.Scan(Name)?.InstalledVersion;
        AppState = InstalledVersion is null ? AppState.AvailableForInstall
            : ActualVersion is not null && ActualVersion.CompareTo(InstalledVersion) > 0 ? AppState.AvailableForUpdate
            : AppState.Installed;
    }
}
