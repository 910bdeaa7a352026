using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Authorization;
using DorriTix.Updater.Client.Services.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorriTix.Updater.Client.ViewModels;

public partial class HostVm : ReactiveObject
{
    [Reactive] public ReactiveObject? CurrentViewModel { get; set; }
    public ManageVm ManageVm { get; }
    public SettingVm SettingVm { get; }
    public ReactiveCommand<View.Abstractions.IHidable, Unit> Close { get; }
    [Reactive] public bool ShowUpdateButton { get; private set; }
    [Reactive] public bool ShowManageButton { get; private set; }
    public ReactiveCommand<Unit, Unit> UpdateApplication { get; }

    private readonly IUserRoleManager _userRoleManager;

    public HostVm(AuthVm authVm,
        IApplicationUpdater applicationUpdater,
        IServiceProvider serviceProvider,
        IUserRoleManager userRoleManager,
        ManageVm manageVm,
        SettingVm settingVm
        )
    {
        _userRoleManager = userRoleManager;
        ManageVm = manageVm;
        SettingVm = settingVm;
        UpdateApplication = ReactiveCommand.Create(applicationUpdater.Update);

        // On false the sign-in view is shown; on true the updater starts and the tool list is
        // shown. Sign-in ends on a pool thread, and the view follows CurrentViewModel.
        authVm.Authorized.ObserveOn(RxApp.MainThreadScheduler).Subscribe(authorized =>
        {
            if (!authorized)
            {
                CurrentViewModel = authVm;
                return;
            }
            applicationUpdater.Start();
            CurrentViewModel = serviceProvider.GetServiceOrThrow<UpdaterBoxVm>();
            UpdateShowManageButton();
        });
        
        // Stops the pipe server used for the sign-in code, whatever the result.
        authVm.Authorized.Subscribe(_ => AuthCode.StopPipeServer());
        ManageVm.LogoutCommand.Subscribe(_ =>
        {
            // Admin status is read again after logout to refresh the manage button.
            ShowManageButton = userRoleManager.IsCurrentUserAdmin();
        });
        applicationUpdater.Released.ObserveOn(RxApp.MainThreadScheduler).Subscribe(x => ShowUpdateButton = x);
        Close = ReactiveCommand.Create(
            (View.Abstractions.IHidable win) => win.Hide());
    }

    /// <summary>
    /// Reads the user's roles, then shows the manage button to admins.
    /// </summary>
    private void UpdateShowManageButton()
    {
        Observable.FromAsync(_userRoleManager.InitializeUserQualification)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ShowManageButton = _userRoleManager.IsCurrentUserAdmin(), _ => ShowManageButton = false);
    }
}
