/*
 * Connects one tool card to its view model through ReactiveUI bindings that are created when the
 * view activates. The card shows the tool's icon, title, description, installed version and the
 * release notes of the selected version. The view model's AppState decides which of the delete,
 * update and version-choice controls are visible. The card also hands its own ViewModel to the
 * UpdateButton and AccessButton child views, so their commands act on the same tool.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ModernWpf.Controls;
using DorriTix.Updater.Client.View.Controls;
using DorriTix.Updater.Client.View.ToolStateControls;
using DorriTix.Updater.Client.ViewModels;
using ReactiveUI;
using System;
using DorriTix.Updater.Client.Extensions;
using DorriTix.Updater.Client.Helpers;
using DorriTix.Updater.Client.Services.Enums;

namespace DorriTix.Updater.Client.View
{
    /// <inheritdoc />
    public partial class Tool
    {
        /// <inheritdoc />
        public Tool()
        {
            // The named elements used by every binding below (ToolIcon, ToolName, DeleteButton and
            // the rest) are created here.
            InitializeComponent();

            // Each binding is added to disposables and released on deactivation, so activating the
            // view again rebuilds them instead of stacking duplicates.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.IconUrl, v => v.ToolIcon.Source).DisposeWith(disposables);
                // The ring uses the inverting conversion on IsCanExecute, while SimpleStackPanel
                // uses the plain conversion on the same flag, so the two swap places as the flag
                // changes.
                this.OneWayBind(ViewModel, vm => vm.IsCanExecute, v => v.ProgressRing.Visibility, x => x.BooleanToVisibilityInverting()).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, v => v.ToolName.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.ToolName.ToolTip).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Description, v => v.Description.Text).DisposeWith(disposables);

                // The null-conditional passes null to ItemsSource when there are no release notes,
                // instead of calling SplitString on null.
                this.OneWayBind(ViewModel, vm => vm.SelectedVersion.ReleaseNotes, v => v.ItemsControlReleaseNotes.ItemsSource, 
                    x => x?.SplitString()).DisposeWith(disposables);

                // The text is filled in every state, but the next binding hides it while AppState
                // is AvailableForInstall.
                this.OneWayBind(ViewModel, vm => vm.InstalledVersion.Version, v => v.InstalledToolVersion.Text).DisposeWith(disposables);
                //InstalledToolVersion.Visibility
                this.OneWayBind(ViewModel, vm => vm.AppState, v => v.InstalledToolVersion.Visibility, 
                    x => (x != AppState.AvailableForInstall).BooleanToVisibility()).DisposeWith(disposables);

                //Контент кнопки с информацией о версии
                this.OneWayBind(ViewModel, vm => vm.SelectedVersion, v => v.InfoButton.Content,
                    x => x != null ? $"Подробнее о версии {x.Version}" : $"Подробнее").DisposeWith(disposables);

                // The command parameter is InstalledVersion, not SelectedVersion, so Delete
                // receives the version that is currently installed.
                this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton, 
                    vm => vm.InstalledVersion).DisposeWith(disposables);
                // Delete is offered in every state but AvailableForInstall, update only in
                // AvailableForUpdate, and the version choice only in AvailableForInstall.
                this.OneWayBind(ViewModel, vm => vm.AppState, v => v.DeleteButton.Visibility,
                    x => (x != AppState.AvailableForInstall).BooleanToVisibility(true)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.AppState, v => v.UpdateButton.Visibility,
                    x => (x == AppState.AvailableForUpdate).BooleanToVisibility(true)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.AppState, v => v.AccessButton.Visibility,
                    x => (x == AppState.AvailableForInstall).BooleanToVisibility(true)).DisposeWith(disposables);
                // The state controls are views of this same tool.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.UpdateButton.ViewModel).DisposeWith(disposables);
                // WhenAnyValue re-emits whenever ViewModel is replaced, so both child views follow
                // a new tool as well as the first one.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.AccessButton.ViewModel).DisposeWith(disposables);

                // The button panel shows only while IsCanExecute is true, which is the opposite of
                // the progress ring above.
                this.OneWayBind(ViewModel, vm => vm.IsCanExecute, v => v.SimpleStackPanel.Visibility, 
                    x => x.BooleanToVisibility(true)).DisposeWith(disposables);
            });
        }
    }
}
