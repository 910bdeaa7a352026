/*
 * Reports exits of watched processes as AppType values, starts watching on request, and checks
 * whether a type is running.
 */
using JalmeTra.Updater.Dto.Enums;
using System;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IProcessesObserver : IDisposable
{
    IObservable<AppType> SpecifiedProcessesExited { get; }
    void InitializeProcessesObserving();
    bool IsProcessRunning(AppType appType);
}
