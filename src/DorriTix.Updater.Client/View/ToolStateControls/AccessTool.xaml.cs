/*
 * Shows a version picker bound to a ToolVm: the radio list shows the versions, and the user's
 * choice flows back as the selected version, which the install command receives; the select button
 * shows only when the view model allows it.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using DorriTix.Updater.Client.Extensions;
using DorriTix.Updater.Client.ViewModels;
using ReactiveUI;

namespace DorriTix.Updater.Client.View.ToolStateControls;

public partial class AccessTool : ReactiveUserControl<ToolVm>
{
    public AccessTool()
    {
        InitializeComponent();
        // Bindings are made on each activation and disposed on deactivation, so repeated
        // activation does not stack duplicates.
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.Versions, tool => tool.RadioButtons.ItemsSource)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.SelectedVersion, tool => tool.RadioButtons.SelectedItem)
                .DisposeWith(disposables);
            // The current SelectedVersion is passed as the Download command's parameter.
            this.BindCommand(ViewModel, vm => vm.Download, tool => tool.InstallBtn, vm => vm.SelectedVersion)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsCanExecute, tool => tool.SelectVersionBtn.Visibility,
                    x => x.BooleanToVisibility())
                .DisposeWith(disposables);
        });
    }
    
    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        => Flyout.Hide();

    /// <summary>
    /// Closes the flyout after install.
    /// </summary>
    private void InstallBtn_OnClick(object sender, RoutedEventArgs e)
        => Flyout.Hide();
}
