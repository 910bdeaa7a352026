// Stand-in for the H.Pipes package (not served here): only what this program calls.
using System.IO.Pipes;

namespace H.Pipes;

/// <summary>
/// Connects to a PipeServer of the same name on this machine and writes messages to it.
/// </summary>
public sealed class PipeClient<T>(string pipeName) : IAsyncDisposable
{
    private readonly NamedPipeClientStream _stream = new(".", pipeName, PipeDirection.Out, PipeOptions.Asynchronous);

    public Task ConnectAsync(CancellationToken cancellationToken = default) => _stream.ConnectAsync(cancellationToken);

    public Task WriteAsync(T value, CancellationToken cancellationToken = default) =>
        PipeMessages.WriteAsync(_stream, value, cancellationToken);

    public ValueTask DisposeAsync() => _stream.DisposeAsync();
}
