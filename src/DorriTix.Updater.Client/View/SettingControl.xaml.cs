/*
 * Settings panel code-behind. On activation it binds two toggles and the cache size text both ways
 * and wires the Quit and ClearCache commands. It binds four corner borders whose opacity reflects
 * the current notification position. The mouse enter, leave and down events of those borders are
 * merged per event kind and forwarded to view-model commands, each receiving the event's Source as
 * its parameter. All subscriptions are disposed on deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Notifications.Wpf.Core.Controls;
using DorriTix.Updater.Client.Extensions;
using DorriTix.Updater.Client.ViewModels;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace DorriTix.Updater.Client.View;

/// <summary>
/// Interaction logic for SettingControl.xaml
/// </summary>
public partial class SettingControl : ReactiveUserControl<SettingVm>
{
    public SettingControl()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            // Two-way binding, so flipping the switch writes IsAutoUpdate back and view-model
            // changes move the switch.
            this.Bind(ViewModel,
                    vm => vm.IsAutoUpdate,
                    view => view.ToggleSwitchAutoUpdate.IsOn)
                .DisposeWith(disposables);
            this.Bind(ViewModel,
                    vm => vm.IsShowNotification,
                    view => view.ToggleSwitchShowNotification.IsOn)
                .DisposeWith(disposables);
            // Two-way, so the displayed text follows CacheSize and edits to Text flow back to it.
            this.Bind(ViewModel,
                    vm => vm.CacheSize,
                    view => view.CacheSize.Text)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel,
                vm => vm.Quit,
                view => view.CloseBtn).DisposeWith(disposables);
            this.BindCommand(ViewModel,
                    vm => vm.ClearCache,
                    view => view.ClearCache)
                .DisposeWith(disposables);
            // Each corner passes the same NotificationPosition to PositionToOpacity along with its
            // own enum value, so all four borders re-evaluate together whenever the position
            // changes.
            this.OneWayBind(ViewModel,
                    vm => vm.NotificationPosition,
                    view => view.BorderTopLeft.Opacity,
                    x => x.PositionToOpacity(NotificationPosition.TopLeft))
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel,
                    vm => vm.NotificationPosition,
                    view => view.BorderTopRight.Opacity,
                    x => x.PositionToOpacity(NotificationPosition.TopRight))
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel,
                    vm => vm.NotificationPosition,
                    view => view.BorderBottomLeft.Opacity,
                    x => x.PositionToOpacity(NotificationPosition.BottomLeft))
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel,
                    vm => vm.NotificationPosition,
                    view => view.BorderBottomRight.Opacity,
                    x => x.PositionToOpacity(NotificationPosition.BottomRight))
                .DisposeWith(disposables);
            // The nested pairwise Merge calls fold the four MouseEnter streams into one. Throttle
            // emits an enter only after 500 ms with no further enter on any corner. For example,
            // entering TopLeft and then TopRight 200 ms later yields a single TopRight event, 500
            // ms after TopRight was entered. Throttle is given the main-thread scheduler, so the
            // command runs on the UI thread.
            Observable
                .Merge(
                    Observable
                        .Merge(
                            Observable
                                .Merge(
                                    BorderTopLeft.Events().MouseEnter,
                                    BorderTopRight.Events().MouseEnter),
                            BorderBottomLeft.Events().MouseEnter),
                    BorderBottomRight.Events().MouseEnter
                )
                .Throttle(TimeSpan.FromMilliseconds(500),RxApp.MainThreadScheduler)
                .Select(x => x.Source)
                .InvokeCommand(this,
                    x => x.ViewModel.MouseEnter)
                .DisposeWith(disposables);
            // Leave events are not throttled and reach MouseLeave immediately. If a corner is
            // entered and left within 100 ms, the leave runs at once and the throttled enter
            // follows about 400 ms later. ObserveOn keeps the command on the UI thread.
            Observable
                .Merge(
                    Observable
                        .Merge(
                            Observable
                                .Merge(
                                    BorderTopLeft.Events().MouseLeave,
                                    BorderTopRight.Events().MouseLeave),
                            BorderBottomLeft.Events().MouseLeave),
                    BorderBottomRight.Events().MouseLeave
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x.Source)
                .InvokeCommand(this,
                    x => x.ViewModel.MouseLeave)
                .DisposeWith(disposables);
            // MouseDown is a bubbling routed event, so its Source can be an element nested inside
            // the border rather than the border itself. That element is what MouseDown receives as
            // its parameter.
            Observable
                .Merge(
                    Observable
                        .Merge(
                            Observable
                                .Merge(
                                    BorderTopLeft.Events().MouseDown,
                                    BorderTopRight.Events().MouseDown),
                            BorderBottomLeft.Events().MouseDown),
                    BorderBottomRight.Events().MouseDown
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x.Source)
                .InvokeCommand(this,
                    x => x.ViewModel.MouseDown)
                .DisposeWith(disposables);
        });
    }
}
