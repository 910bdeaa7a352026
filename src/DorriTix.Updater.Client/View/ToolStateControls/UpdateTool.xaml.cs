/*
 * While the view is active, binds the view model's Download command to InstallBtn with
 * ActualVersion as its parameter, and disposes the binding on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using DorriTix.Updater.Client.ViewModels;
using ReactiveUI;

namespace DorriTix.Updater.Client.View.ToolStateControls;

/// <summary>
/// Логика взаимодействия для UpdateTool.xaml
/// </summary>
public partial class UpdateTool
{
    public UpdateTool()
    {
        InitializeComponent();
        this.WhenActivated(d => this.BindCommand(ViewModel, vm => vm.Download, tool => tool.InstallBtn, vm => vm.ActualVersion).DisposeWith(d));
    }
}
