/*
 * Lists products: on activation it feeds the view model's Products one way into the Products items
 * control, and the binding is dropped on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using DorriTix.Updater.Client.Extensions;
using DorriTix.Updater.Client.ViewModels;
using ReactiveUI;

namespace DorriTix.Updater.Client.View;

/// <summary>
/// Interaction logic for ProductsBox.xaml
/// </summary>
public partial class ProductsBox : ReactiveUserControl<ProductsBoxVmBase>
{
    public ProductsBox()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel,
                    vm => vm.Products,
                    view => view.Products.ItemsSource)
                .DisposeWith(disposables);
        });
    }
}
