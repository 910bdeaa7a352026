/*
 * Backs the tray icon. It sets the icon and tooltip, and exposes commands that open the host
 * window and close the main window. A successful update shows a notice with the version, and a
 * finished download runs Quit. A request from the duplicate-window observer shows the host window.
 * Observers switch to the main thread before changing bound state.
 */
using System.Reactive;
using System.Reactive.Linq;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorriTix.Updater.Client.ViewModels;

public class MainVm : ReactiveObject
{
    public MainVm(
        IApplicationNotification applicationNotification,
        IApplicationUpdater applicationUpdater,
        Abstractions.IWindowDisplay hostWindow,
        View.Abstractions.IClosable mainWindow,
        Abstractions.IDuplicateWindowOpenObserver duplicateWindowOpenObserver,
        IToolsLocalObserver toolsLocalObserver
    )
    {
        IconPath = "pack://application:,,,/;component/Resources/Tray.ico";
        // Quit is assigned only at the end of the constructor, so a download signalled before then
        // is skipped by the null check.
        applicationUpdater.Downloaded.Subscribe(_ => Quit?.Execute().Subscribe());
        applicationUpdater.Success
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(version =>
            {
                applicationNotification.ShowSuccess(
                    $"Обновление приложения успешно завершено. Версия - {version}.");
            });

        duplicateWindowOpenObserver.WindowOpenRequested
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => hostWindow.ShowHostWindow());

        // DistinctUntilChanged drops repeated statuses, so the icon changes only when the state
        // flips. True sets the waiting icon and warning tooltip; false restores the default icon
        // and product name.
        toolsLocalObserver.PreparationToolInstalled
            .DistinctUntilChanged()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(status =>
            {
                if (!status)
                {
                    IconPath = "pack://application:,,,/;component/Resources/Tray.ico";
                    ToolTip = Constants.ProductName;
                    return;
                }

                IconPath = "pack://application:,,,/;component/Resources/TrayWait.ico";
                ToolTip = "Внимание. Ожидается установка обновления!";
            });

        Open = ReactiveCommand.Create(hostWindow.ShowHostWindow);
        Quit = ReactiveCommand.Create(mainWindow.Close);
    }

    public ReactiveCommand<Unit, Unit> Open { get; }

    public ReactiveCommand<Unit, Unit> Quit { get; }
    [Reactive] public string ToolTip { get; private set; }

    [Reactive] public string IconPath { get; private set; }
}
