/*
 * View model for the updater window. It holds the product boxes and progress rows as DynamicData
 * sources, bound to read-only collections on the UI thread. The release box is added and selected
 * at once. After user roles load, testers also get the test box, and then remote tool polling
 * starts. Tool progress adds or updates rows, message-bus strings remove them, and the first
 * processed-tools signal clears the loading flag.
 */
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using Microsoft.Extensions.Configuration;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Extensions;
using DorriTix.Updater.Client.Services.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows;

namespace DorriTix.Updater.Client.ViewModels;

public class UpdaterBoxVm : ReactiveObject
{
    private readonly SourceList<ProductsBoxVmBase> _productBoxes = new();
    private ReadOnlyObservableCollection<ProductsBoxVmBase> _productBoxesCollection = null!;
    /// <summary>
    /// Keyed by Name, so new progress for the same app replaces its row instead of adding a second
    /// one.
    /// </summary>
    private readonly SourceCache<ProgressInfo, string> _progressApps = new(x => x.Name);
    private ReadOnlyObservableCollection<ProgressInfo> _progressAppsCollection = null!;

    /// <summary>
    /// Starts true and turns false at the first ToolsProcessed signal; nothing here sets it back to
    /// true.
    /// </summary>
    [Reactive] public bool IsToolsLoading { get; private set; } = true;

    [Reactive] public ProductsBoxVmBase? SelectedProductsBox { get; set; }
    
    public ReadOnlyObservableCollection<ProgressInfo> ProgressApps => _progressAppsCollection;
    public ReadOnlyObservableCollection<ProductsBoxVmBase> ProductBoxes => _productBoxesCollection;

    public UpdaterBoxVm(IServiceProvider serviceProvider,
        IUserRoleManager userRoleManager,
        IToolsManager toolsManager,
        IToolsRemoteObserver toolsRemoteObserver,
        IConfiguration configuration,
        Serilog.ILogger logger)
    {
        // Runs first so that the bound collections exist before any box is added or selected.
        ConnectSourceToUiCollections();

        var releaseBox = serviceProvider.GetServiceOrThrow<ReleaseProductsBoxVm>();
        _productBoxes.Add(releaseBox);
        SelectedProductsBox = releaseBox;

        toolsManager.ProgressChanged
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(progress => _progressApps.AddOrUpdate(progress));
        // The ✕ of a progress row sends that row's text.
        MessageBus.Current.Listen<string>()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text => _progressApps.Remove(_progressApps.Items.Where(p => p.ToString() == text)));

        toolsRemoteObserver.ToolsProcessed
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => IsToolsLoading = false);

        // Testers get the test box too; polling starts once every box listens.
        Observable.FromAsync(userRoleManager.InitializeUserQualification)
            .Catch((Exception e) =>
            {
                logger.Error(e, "Не удалось получить роли пользователя.");
                // A failed role lookup is logged and replaced by one value, so polling still
                // starts.
                return Observable.Return(Unit.Default);
            })
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                if (userRoleManager.IsCurrentUserTester())
                {
                    _productBoxes.Add(serviceProvider.GetServiceOrThrow<ReleaseCandidateProductsBoxVm>());
                }

                toolsRemoteObserver.InitializeRemoteToolsObserving(configuration);
            });
    }

    private void ConnectSourceToUiCollections()
    {
        // Subscribe is what activates each binding; without it the collections stay empty.
        _progressApps.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _progressAppsCollection)
            .Subscribe();

        _productBoxes.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _productBoxesCollection)
            .Subscribe();
    }
}
