using System;
using System.Threading;
using System.Threading.Tasks;
using H.Pipes;
using H.Pipes.Args;

namespace DorriTix.Updater.Client.Services.Authorization;

/// <summary>
/// Статический класс для работы с кодом авторизации.
/// </summary>
public static class AuthCode
{
    // Имя обработчика события
    private const string HandleName = "BIMToolsBOX.Updater.Event.Handle";
    // Имя трубы для передачи данных между процессами
    private const string PipeName = "BIMToolsBOX.Updater.Pipe.Name";
    // Хранит код авторизации.
    private static string? _authCode;

    /// <summary>
    /// Получает код авторизации.
    /// </summary>
    /// <returns>Код авторизации.</returns>
    public static string Get()
    {
        // Named wait handle shared across processes, so the server callback in this process can
        // release the wait.
        using var handle = new EventWaitHandle(false, EventResetMode.ManualReset, HandleName);
        // Waits at most 30 seconds; on timeout the code is still null and the next line throws.
        handle.WaitOne(TimeSpan.FromSeconds(30));

        var authCode = _authCode ?? throw new ApplicationException("Не удалось получить код авторизации.");

        // Signals the sending process, which blocks until this handle is set, so it can finish.
        handle.Set();

        return authCode;
    }

    /// <summary>
    /// Асинхронно устанавливает код в сессию пайпа.
    /// </summary>
    /// <param name="code">Код для передачи в сессию пайпа.</param>
    public static async void Set(string code)
    {
        // Opened before writing so the later wait uses the same named handle the receiver sets.
        using var handle = new EventWaitHandle(false, EventResetMode.ManualReset, HandleName);

        await using var client = new PipeClient<string>(PipeName);

        await client.ConnectAsync();
        await client.WriteAsync(code);

        // Blocks with no timeout until the receiving process has read the code.
        handle.WaitOne();
    }

    // Токен, используемый для отмены операции сервера пайпа
    private static CancellationTokenSource _tokenSource = new();

    /// <summary>
    /// Запускает сервер пайпа.
    /// </summary>
    public static void StartPipeServer()
    {
        // Each start takes a fresh token, so a stop before this start does not block it;
        // cancelling the token ends the wait below and the server is disposed.
        var token = (_tokenSource = new CancellationTokenSource()).Token;
        Task.Run(async () =>
        {
            var server = new PipeServer<string>(PipeName);

            try
            {
                // Only the first message matters, since the server is stopped after it.
                server.MessageReceived += (_, args) =>
                {
                    // Принимает код, сохраняет и разблокирует вызывающий поток
                    _authCode = args.Message;

                    // Sets the shared handle so a waiting Get returns.
                    using var e = new EventWaitHandle(false, EventResetMode.ManualReset, HandleName);

                    e.Set();

                    StopPipeServer();
                };

                await server.StartAsync();
                await Task.Delay(Timeout.Infinite, token);
            }
            finally
            {
                await server.DisposeAsync();
            }
        }, token);
    }

    /// <summary>
    /// Останавливает сервер пайпа.
    /// </summary>
    public static void StopPipeServer() => _tokenSource.Cancel();
}
