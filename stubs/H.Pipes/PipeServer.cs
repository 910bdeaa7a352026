// Stand-in for the H.Pipes package (not served here): only what this program calls.
using System.IO.Pipes;
using H.Pipes.Args;

namespace H.Pipes;

/// <summary>
/// Listens on a named pipe, one client after another, and raises MessageReceived for each message.
/// </summary>
public sealed class PipeServer<T>(string pipeName) : IAsyncDisposable
{
    private readonly CancellationTokenSource _stop = new();
    private Task _listening = Task.CompletedTask;

    public event EventHandler<ConnectionMessageEventArgs<T>>? MessageReceived;

    /// <summary>
    /// Starts listening; the first connection is awaited in the background.
    /// </summary>
    public Task StartAsync()
    {
        _listening = Task.Run(ListenAsync);
        return Task.CompletedTask;
    }

    private async Task ListenAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                await using var stream = new NamedPipeServerStream(pipeName, PipeDirection.In,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await stream.WaitForConnectionAsync(_stop.Token);
                await foreach (var message in PipeMessages.ReadAllAsync<T>(stream, _stop.Token))
                {
                    MessageReceived?.Invoke(this, new ConnectionMessageEventArgs<T>(message));
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (IOException)
            {
                // The client went away in the middle of a message: wait a moment for the next one.
                await Task.Delay(100);
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        await _stop.CancelAsync();
        await _listening;
        _stop.Dispose();
    }
}
