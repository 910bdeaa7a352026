using System.Reactive;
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

    public HostVm(AuthVm authVm,
        IApplicationUpdater applicationUpdater,
        IServiceProvider serviceProvider,
        IUserRoleManager userRoleManager
        )
    {
        // On false the sign-in view is shown; on true the updater starts and the tool list is
        // shown.
        authVm.Authorized.Subscribe(authorized =>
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
        
        // This second subscription also runs on every emission, including false, so it calls Start
        // and replaces the view after the first handler.
        authVm.Authorized.Subscribe(a =>
        {
            // Stops the pipe server used for the sign-in code.
            AuthCode.StopPipeServer();
            applicationUpdater.Start();
            CurrentViewModel = serviceProvider.GetServiceOrThrow<UpdaterBoxVm>();
            UpdateShowManageButton();
        });
        ManageVm.LogoutCommand.Subscribe(a =>
        {
            // Admin status is read again after logout to refresh the manage button.
            ShowManageButton = userRoleManager.IsCurrentUserAdmin();
        });
        applicationUpdater.ShowUpdateButton.Subscribe(x => ShowUpdateButton = x);
        Close = ReactiveCommand.Create(
            (View.Abstractions.IHidable win) => win.Hide());
    }
}
