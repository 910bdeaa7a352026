/*
 * Uses a named pipe so that a later launch can signal the running instance. StartObserving hosts a
 * pipe server on a background task and pushes a Unit into WindowOpenRequested for each message it
 * receives. SetOpenRequested connects as a client, writes one empty message and disposes the
 * client. Dispose cancels the token whose infinite delay keeps the server alive, which lets the
 * server's finally block dispose it, and then disposes the subject.
 */
using H.Pipes;
using H.Pipes.Args;
using DorriTix.Updater.Client.Abstractions;
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace DorriTix.Updater.Client.Services;

public class DuplicateWindowOpenObserver : IDuplicateWindowOpenObserver
{
    /// <summary>
    /// Client and server both use this one constant, so they always meet on the same pipe.
    /// </summary>
    private const string PipeName = "BIMToolsBOX.Updater.Pipe.Mutex";
    private readonly CancellationTokenSource _tokenSource = new();
    public Subject<Unit> WindowOpenRequested { get; } = new();

    public async void SetOpenRequested()
    {
        var client = new PipeClient<string>(PipeName);
        try
        {
            await client.ConnectAsync();
            await client.WriteAsync(string.Empty);
        }
        finally
        {
            await client.DisposeAsync();
        }
    }

    public void StartObserving()
    {
        _ = Task.Run(async () =>
        {
            var server = new PipeServer<string>(PipeName);
            try
            {
                // The message content is ignored, so any message counts as one open request.
                server.MessageReceived += (_, _) => { WindowOpenRequested.OnNext(Unit.Default); };

                await server.StartAsync();
                // Keeps the server alive until the observer is disposed.
                await Task.Delay(Timeout.InfiniteTimeSpan, _tokenSource.Token);
            }
            finally
            {
                await server.DisposeAsync();
            }
        }, _tokenSource.Token);
    }

    public void Dispose()
    {
        _tokenSource.Cancel();
        _tokenSource?.Dispose();
        WindowOpenRequested?.Dispose();
    }
}
