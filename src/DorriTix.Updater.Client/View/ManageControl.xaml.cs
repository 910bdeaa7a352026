/*
 * Code-behind for the role management control. On activation it binds the role email text and the
 * selected role two-way, and fills the role combo box one-way from the roles. It also wires the
 * add and remove role buttons to their commands, and every binding is disposed on deactivation.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace DorriTix.Updater.Client.View;

/// <summary>
/// Логика взаимодействия для ManageControl.xaml
/// </summary>
public partial class ManageControl
{
	public ManageControl()
	{
		InitializeComponent();

		this.WhenActivated(disposables =>
		{
			this.Bind(ViewModel, vm => vm.RoleEmails, view => view.RoleEmailTextBox.Text).DisposeWith(disposables);
			this.OneWayBind(ViewModel, vm => vm.Roles, view => view.RoleComboBox.ItemsSource).DisposeWith(disposables);
			this.Bind(ViewModel, vm => vm.SelectedRole, view => view.RoleComboBox.SelectedItem).DisposeWith(disposables);
			this.BindCommand(ViewModel, vm => vm.AddRole, view => view.AddRoleButton).DisposeWith(disposables);
			this.BindCommand(ViewModel, vm => vm.RemoveRole, view => view.RemoveRoleButton).DisposeWith(disposables);
		});
	}
}
