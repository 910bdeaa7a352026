/*
 * Publishes local tool events: installs and uninstalls as ToolInstallInfo, install folder changes,
 * progress and a preparation-tool flag. The two methods record or delete a tool by name.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using DorriTix.Updater.Client.Services.Models;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IToolsLocalObserver
{
    Subject<ToolInstallInfo> ToolInstalled { get; }
    Subject<ToolInstallInfo> ToolUninstalled { get; }
    IObservable<Unit> InstallFolderChanged { get; }
    Subject<ProgressInfo> ToolProgressChanged { get; }
    Subject<bool> PreparationToolInstalled { get; }
    void SetToolInstalled(string name);
    void DeleteToolInstalled(string name);
}
