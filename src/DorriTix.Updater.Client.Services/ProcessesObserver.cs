/*
 * Polls the process list every ten seconds, tracks each process whose name is in _processNames by
 * its id, and publishes an AppType on SpecifiedProcessesExited when a tracked process exits and no
 * remaining tracked name contains that type's label. Tracking starts only after
 * InitializeProcessesObserving; until then IsProcessRunning returns false. The timer callback and
 * the Exited handlers all read and change the same concurrent dictionary.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using JalmeTra.Updater.Dto.Enums;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using FastEnumUtility;

namespace DorriTix.Updater.Client.Services;

/// <inheritdoc />
public class ProcessesObserver : IProcessesObserver, IDisposable
{
    /// <summary>
    /// Keyed by process id, so a process already tracked is skipped on later polls; each value
    /// holds the Process and its Exited subscription.
    /// </summary>
    private readonly ConcurrentDictionary<int, ProcessData> _processes = new();
    private readonly Subject<AppType> _specifiedProcessesExited = new();
    /// <summary>
    /// Compared with Process.ProcessName by exact, case-sensitive equality during polling, unlike
    /// the case-insensitive substring checks used for lookups.
    /// </summary>
    private readonly string[] _processNames = [
        AppType.Revit.GetLabel()!,
        AppType.Autocad.GetLabel()!,
        AppType.Navisworks.GetLabel()!];
    private IDisposable? _processesSubscription;

    /// <inheritdoc />
    public IObservable<AppType> SpecifiedProcessesExited => _specifiedProcessesExited;

    /// <inheritdoc />
    public void InitializeProcessesObserving()
    {
        // TimeSpan.Zero makes the first poll run at once, then every ten seconds.
        _processesSubscription = Observable
            .Timer(TimeSpan.Zero, TimeSpan.FromSeconds(10))
            .Subscribe(_ => { UpdateProcesses(); });
    }

    /// <inheritdoc />
    public bool IsProcessRunning(AppType appType)
    {
        // Reads only what earlier polls recorded, so a process started since the last poll is not
        // seen yet.
        return _processes.Any(p => p.Value.ProcessName
            .Contains(appType.GetLabel() ?? string.Empty, StringComparison.OrdinalIgnoreCase));
    }

    public void Dispose()
    {
        _processesSubscription?.Dispose();
        _specifiedProcessesExited.Dispose();

        if (_processes.Any())
            foreach (var process in _processes)
                process.Value.Dispose();
    }

    private void UpdateProcesses()
    {
        foreach (var process in Process.GetProcesses().Where(x => _processNames.Contains(x.ProcessName)))
            if (!_processes.ContainsKey(process.Id))
            {
                try
                {
                    // Exited is raised only with EnableRaisingEvents set; if setting it throws,
                    // the process is skipped and tried again on the next poll.
                    process.EnableRaisingEvents = true;
                }
                catch
                {
                    continue;
                }

                var eventListener = Observable
                    .FromEventPattern(
                        h => process.Exited += h,
                        h => process.Exited -= h)
                    .Subscribe(obj => OnProcessExit(obj.Sender));

                _processes.TryAdd(process.Id, new ProcessData(process, eventListener));
            }
    }

    private void OnProcessExit(object? sender)
    {
        if (sender is not Process process)
            return;

        var processId = process.Id;
        if (_processes.TryGetValue(processId, out var processData))
        {
            processData.Dispose();
            _processes.TryRemove(processId, out _);
        }

        // All three types are checked after any exit, so a type with no tracked process is
        // published again each time any tracked process exits.
        CheckRunningProcesses(AppType.Revit);
        CheckRunningProcesses(AppType.Autocad);
        CheckRunningProcesses(AppType.Navisworks);
    }

    private void CheckRunningProcesses(AppType appType)
    {
        if (!_processes.Any(p => p.Value.ProcessName
                .Contains(appType.GetLabel() ?? string.Empty, StringComparison.OrdinalIgnoreCase)))
            _specifiedProcessesExited.OnNext(appType);
    }
}
