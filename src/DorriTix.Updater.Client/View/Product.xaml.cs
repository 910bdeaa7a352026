/*
 * Code-behind for a single product panel that connects its named controls to a ProductVm each time
 * the view is activated. Three buttons run the view model's UpdateAll, OpenTelegram and
 * OpenWebSite commands. The product name is bound both ways, and the tools list one way. Button
 * visibility is derived from view-model values, and every binding is released on deactivation.
 */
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
    public Product()
    {
        InitializeComponent();
        // The bindings are created per activation and added to disposables, so they are torn down
        // on deactivation and a later re-activation does not stack duplicate subscriptions.
        this.WhenActivated(disposables =>
        {
            this.BindCommand(ViewModel,
                    vm => vm.UpdateAll,
                    view => view.UpdateAllBtn)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel,
                    vm => vm.OpenTelegram,
                    view => view.Telegram)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel,
                    vm => vm.OpenWebSite,
                    view => view.WebSite)
                .DisposeWith(disposables);
            // Bind is two-way, so a change to the TextBlock's Text would be written back to
            // ProductName.
            this.Bind(ViewModel,
                    vm => vm.ProductName,
                    view => view.ProductNameTextBlock.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel,
                    vm => vm.Tools,
                    view => view.ToolsItemsControl.ItemsSource)
                .DisposeWith(disposables);
            // Visibility follows the ShowUpdateAllButton flag, converted by the
            // BooleanToVisibility extension.
            this.OneWayBind(ViewModel,
                    vm => vm.ShowUpdateAllButton,
                    view => view.UpdateAllBtn.Visibility,
                    x => x.BooleanToVisibility())
                .DisposeWith(disposables);
            // The Telegram button shows only for a non-empty link: null or "" makes IsNullOrEmpty
            // true, which is negated to false before conversion.
            this.OneWayBind(ViewModel,
                    vm => vm.ProductTelegram,
                    view => view.Telegram.Visibility,
                    x => (!string.IsNullOrEmpty(x)).BooleanToVisibility())
                .DisposeWith(disposables);
            // Same rule as the Telegram button: an empty or null ProductWebSite yields false.
            this.OneWayBind(ViewModel,
                    vm => vm.ProductWebSite,
                    view => view.WebSite.Visibility,
                    x => (!string.IsNullOrEmpty(x)).BooleanToVisibility())
                .DisposeWith(disposables);
        });
    }
}
