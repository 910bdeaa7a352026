using System.Diagnostics;

namespace DorriTix.Updater.Client.Services.Models;

/// <summary>
///     Содержит информацию о процессе и его прослушивателе событий.
/// </summary>
public class ProcessData : IDisposable
{
    private readonly Process _process;
    private readonly IDisposable _listener;

    public ProcessData(Process process, IDisposable listener)
    {
        ProcessName = process.ProcessName;
        _process = process;
        _listener = listener;
    }

    public string ProcessName { get; }

    public void Dispose()
    {
        _process.Dispose();
        _listener.Dispose();
    }
}
