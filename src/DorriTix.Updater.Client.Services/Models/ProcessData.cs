using System.Diagnostics;

namespace DorriTix.Updater.Client.Services.Models;

/// <summary>
///     Содержит информацию о процессе и его прослушивателе событий.
/// Uses as a container on tracking a process.
/// </summary>
public class ProcessData : IDisposable
{
    private readonly Process _process;
    private readonly IDisposable _exitSubscription;

    /// <summary>
    /// Takes ownership of both objects, and Dispose releases them.
    /// </summary>
    public ProcessData(Process process, IDisposable exitSubscription)
    {
        _process = process;
        _exitSubscription = exitSubscription;
        // The name is read once at construction, because Process.ProcessName throws after the
        // process has exited.
        ProcessName = _process.ProcessName;
    }

    public string ProcessName { get; }

    public void Dispose()
    {
        _process.Dispose();
        _exitSubscription.Dispose();
    }
}
