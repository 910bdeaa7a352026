/*
 * Code-behind for the tray main window. On activation it loads the tray icon from a resource path,
 * binds the tooltip, and wires the quit and open commands. Open can be reached from a menu item
 * and from a left click on the tray icon. Close also shuts down the whole application.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using H.NotifyIcon;
using DorriTix.Updater.Client.View.Abstractions;
using ReactiveUI;

namespace DorriTix.Updater.Client.View;

/// <summary>
/// Логика взаимодействия для MainWindow.xaml
/// </summary>
public partial class MainWindow : IClosable
{
	public MainWindow()
	{
		InitializeComponent();

		// Disposes the tray icon and its image once AppMainView has closed.
		AppMainView.Closed += (_, _) =>
		{
			if (TaskbarIcon is not null)
			{
				TaskbarIcon.Icon?.Dispose();
				TaskbarIcon.Dispose();
			}
		};

		this.WhenActivated(disposables =>
		{
			// Each IconPath value is read as a URI, and its resource stream is wrapped in a new
			// Icon.
			this.OneWayBind(ViewModel, vm => vm.IconPath, view => view.TaskbarIcon.Icon,
					path => new System.Drawing.Icon(Application.GetResourceStream(
						new Uri(path))?.Stream))
				.DisposeWith(disposables);

			this.Bind(ViewModel, vm =>
				vm.ToolTip,
				view => view.TaskbarIcon.ToolTipText).DisposeWith(disposables);

			this.BindCommand(ViewModel, vm => vm.Quit, view => view.CloseMenuItem).DisposeWith(disposables);
			this.BindCommand(ViewModel, vm => vm.Open, view => view.OpenToolBox).DisposeWith(disposables);
			this.BindCommand(ViewModel, vm => vm.Open, view => view.TaskbarIcon, nameof(TaskbarIcon.TrayLeftMouseDown))
				.DisposeWith(disposables);
		});
	}

	public new void Close()
	{
		base.Close();
		Application.Current.Shutdown(exitCode: 0);
	}
}
