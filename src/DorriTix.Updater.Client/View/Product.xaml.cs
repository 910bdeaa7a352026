using System.Reactive.Disposables;
using System.Windows;
using ModernWpf.Controls;
using DorriTix.Updater.Client.Extensions;
using DorriTix.Updater.Client.ViewModels;
using ReactiveUI;
using Button = System.Windows.Controls.Button;

namespace DorriTix.Updater.Client.View;

/// <summary>
/// Interaction logic for Product.xaml
/// </summary>
public partial class Product : ReactiveUserControl<ProductVm>
{
    /// <summary>
    /// Code-behind for one product row: name, links, tool list and an update-all button, all wired
    /// to ProductVm while the control is active.
    /// </summary>
    public Product()
    {
        InitializeComponent();
        // Bindings are created on activation and disposed on deactivation, so a recycled or
        // unloaded row stops holding its view model.
        this.WhenActivated(disposables =>
        {
            this.BindCommand(ViewModel,
                    vm => vm.UpdateAll,
                    tool => tool.UpdateAllBtn)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel,
                    vm => vm.OpenTelegram,
                    tool => tool.Telegram)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel,
                    vm => vm.OpenWebSite,
                    tool => tool.WebSite)
                .DisposeWith(disposables);
            // Two-way binding: text written into the block would flow back to ProductName.
            this.Bind(ViewModel,
                    vm => vm.ProductName,
                    tool => tool.ProductNameTextBlock.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel,
                    vm => vm.Tools,
                    tool => tool.ToolsItemsControl.ItemsSource)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel,
                    vm => vm.ShowUpdateAllButton,
                    tool => tool.UpdateAllBtn.Visibility,
                    x => x.BooleanToVisibility())
                .DisposeWith(disposables);
            // A null or empty Telegram link hides its button instead of showing one that has
            // nowhere to go.
            this.OneWayBind(ViewModel,
                    vm => vm.ProductTelegram,
                    tool => tool.Telegram.Visibility,
                    x => (!string.IsNullOrEmpty(x)).BooleanToVisibility())
                .DisposeWith(disposables);
            // Same rule as the Telegram button: the web site button shows only when a link is
            // present.
            this.OneWayBind(ViewModel,
                    vm => vm.ProductWebSite,
                    tool => tool.WebSite.Visibility,
                    x => (!string.IsNullOrEmpty(x)).BooleanToVisibility())
                .DisposeWith(disposables);
        });
    }
}
