/*
 * Code-behind for the host window. On activation it binds the view model's current, settings and
 * management view models two-way to their hosted controls, and shows the update and manage buttons
 * from boolean flags. It also wires the update and close commands. Each binding joins the
 * activation's disposables, so it is removed on deactivation and made again on the next
 * activation.
 */
using System.Reactive.Disposables;
using DorriTix.Updater.Client.Extensions;
using DorriTix.Updater.Client.View.Abstractions;
using ReactiveUI;

namespace DorriTix.Updater.Client.View;

/// <summary>
/// Логика взаимодействия для HostWindow.xaml
/// </summary>
public partial class HostWindow : IHidable
{
	public HostWindow()
	{
		InitializeComponent();

		this.WhenActivated(disposables =>
		{
			// Feeds AppHostWindow into the upper panel's command parameter, so the Close command
			// bound to that panel below receives it.
			this.WhenAnyValue(v => v.AppHostWindow)
				.BindTo(this, v => v.UpperPanel.CommandParameter)
				.DisposeWith(disposables);
			
			this.Bind(ViewModel, vm =>
					vm.CurrentViewModel,
				view => view.ViewModelViewHost.ViewModel)
				.DisposeWith(disposables);

			this.Bind(ViewModel, vm =>
					vm.SettingVm,
				view => view.SettingControl.ViewModel)
				.DisposeWith(disposables);

			this.Bind(ViewModel, vm => vm.ManageVm, view => view.ManageControl.ViewModel)
				.DisposeWith(disposables);

			this.OneWayBind(ViewModel, vm => vm.ShowUpdateButton,
				view => view.UpdateContent.Visibility, new BooleanToVisibilityTypeConverter())
				.DisposeWith(disposables);

			this.BindCommand(ViewModel, vm => vm.UpdateApplication, view => view.UpdateBtn)
				.DisposeWith(disposables);

			this.BindCommand(ViewModel, vm => vm.Close, view => view.UpperPanel)
				.DisposeWith(disposables);

			this.OneWayBind(ViewModel, vm => vm.ShowManageButton, view => view.ManageButton.Visibility,
					x => x.BooleanToVisibility())
				.DisposeWith(disposables);
		});
	}
	void IHidable.Hide() => base.Hide();
}
