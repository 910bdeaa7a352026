/*
 * Shows one host window at a time, resolving it and its view model from the service provider and
 * reusing it until it closes.
 */
using Microsoft.Extensions.DependencyInjection;
using DorriTix.Updater.Client.Abstractions;
using DorriTix.Updater.Client.View;
using DorriTix.Updater.Client.ViewModels;
using System;

namespace DorriTix.Updater.Client.Services;

public class WindowDisplay : IWindowDisplay
{
    private readonly IServiceProvider _serviceProvider;

    public WindowDisplay(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }
    private HostWindow HostWindow { get; set; }
    public void ShowHostWindow()
    {

        // An existing window is activated and shown rather than creating another.
        if (HostWindow != null)
        {

            HostWindow.Activate();
            HostWindow.Show();
            return;
        }

        HostVm viewModel = _serviceProvider.GetService<HostVm>();
        HostWindow = _serviceProvider.GetService<HostWindow>();

        // If either service cannot be resolved, nothing is shown and no window is kept.
        if (HostWindow == null || viewModel == null)
            return;

        // Clearing the reference on close makes the next call resolve a fresh window.
        HostWindow.Closed += (_, _) => HostWindow = null;
        HostWindow.ViewModel = viewModel;
        HostWindow.Show();
    }

}
