/*
 * Runs a browser sign-in. The command starts the pipe server, opens the login page in the default
 * browser, waits for AuthCode.Get to return a code and passes it to TokenService. On success it
 * pushes true to Authorized and shows a notice. On failure it shows an error, logs it and stops
 * the pipe server. Both paths restore CanAuthorize through the dispatcher.
 */
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Authorization;
using DorriTix.Updater.Client.Services.Models.Options;
using Microsoft.Extensions.Options;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace DorriTix.Updater.Client.ViewModels;

public class AuthVm : ReactiveObject
{
    private readonly TokenService _tokenService;
    private readonly WebAppServerOption _webAppServer;
    private readonly AuthorizationOption _authorization;

    public AuthVm(IApplicationNotification applicationNotification,
        IOptions<WebAppServerOption> webAppServerOptions,
        IOptions<AuthorizationOption> authorizationOption,
        ILogger logger,
        TokenService tokenService)
    {
        _tokenService = tokenService;
        _webAppServer = webAppServerOptions.Value;
        _authorization = authorizationOption.Value;

        var canAuthorize = this.WhenAnyValue(x => x.CanAuthorize);
        // The command body runs on the task pool scheduler, so it finishes off the UI thread; this
        // is why both handlers below go through the dispatcher.
        AuthorizeCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // Disables the command for the whole sign-in; it is enabled again when the sign-in ends,
            // on success below or on error.
            CanAuthorize = false;
            AuthCode.StartPipeServer();
            await AuthFromBrowser();
            // Subscribers receive this value on the pool thread, not the UI thread.
            Authorized.OnNext(true);
            applicationNotification.ShowSuccess("Авторизация успешно завершена.");
        },
            canAuthorize,
            RxApp.TaskpoolScheduler
        );

        AuthorizeCommand.ThrownExceptions.Subscribe(exception =>
        {
            applicationNotification.ShowError("Произошла ошибка при авторизации.");
            logger.Error(exception, "Произошла ошибка при авторизации.");
            Application.Current.Dispatcher.Invoke(() => CanAuthorize = true);
            AuthCode.StopPipeServer();
        });

        AuthorizeCommand.Subscribe(_ => Application.Current.Dispatcher.Invoke(() => CanAuthorize = true));

    }

    [Reactive] public bool CanAuthorize { get; set; } = true;
    public ReactiveCommand<Unit, Unit> AuthorizeCommand { get; }

    /// <summary>
    /// Only true is emitted here, once after each successful sign-in.
    /// </summary>
    public Subject<bool> Authorized { get; } = new();

    private async Task AuthFromBrowser()
    {
        // ServerUrl and LoginPath are joined as plain strings, so any slash between them must come
        // from the options.
        var uri = new Uri(_webAppServer.ServerUrl + _authorization.LoginPath);
        await Task.Delay(1000);
        StartBrowser(uri.AbsoluteUri);
        // Task.Run runs Get on a pool thread rather than inline in this method.
        var authCode = await Task.Run(AuthCode.Get);
        await _tokenService.AuthorizeClient(authCode);
    }
        
    private void StartBrowser(string uri)
    {
        // UseShellExecute lets the shell open the URL in the default browser instead of starting
        // it as an executable.
        var startInfo = new ProcessStartInfo
        {
            UseShellExecute = true,
            FileName = uri
        };
        var process = new Process { StartInfo = startInfo };
        process.Start();
    }
}
