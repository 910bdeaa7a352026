/*
 * Binds the updater window's tab control to the view model's product boxes and selected box, fills
 * the progress list and shows the busy ring while tools load. A button click handler sends the
 * clicked button's CommandParameter, as text, over ReactiveUI's shared MessageBus, and any
 * listener for string messages there receives it.
 */
using ReactiveUI;
using System.Windows.Controls;
using ModernWpf.Controls;
using DorriTix.Updater.Client.Helpers;
using DorriTix.Updater.Client.View.Controls;
using DorriTix.Updater.Client.ViewModels;
using TabControl = DorriTix.Updater.Client.View.Controls.TabControlEx;
using System.Windows;
using DorriTix.Updater.Client.Services.Models;
using DorriTix.Updater.Client.Extensions;
using System.Reactive.Disposables;
using BooleanToVisibilityConverter = DorriTix.Updater.Client.Helpers.BooleanToVisibilityConverter;

namespace DorriTix.Updater.Client.View
{
    /// <inheritdoc />
    public partial class UpdaterBox
    {
        /// <inheritdoc />
        public UpdaterBox()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.ProductBoxes, v => v.ToolsTabControl.ItemsSource)
                    .DisposeWith(disposables);
                // The binding is one-way, so a tab the user picks is not written back to
                // SelectedProductsBox.
                this.OneWayBind(ViewModel, vm => vm.SelectedProductsBox, v => v.ToolsTabControl.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProgressApps, v => v.ProgressApps.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.IsToolsLoading, v => v.BusyRing.Visibility,
                    x => x.BooleanToVisibility(true)).DisposeWith(disposables);
            });
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // A click raised by anything other than a Button is ignored.
            if (sender is not Button button)
                return;

            // The message type is string, so only subscribers listening for string receive this
            // text.
            MessageBus.Current.SendMessage(button.CommandParameter.ToString());
        }
    }
}
