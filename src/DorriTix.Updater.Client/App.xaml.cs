using System.Windows;
using DorriTix.Updater.Client.Abstractions;
using DorriTix.Updater.Client.Internal;
using DorriTix.Updater.Client.View;
using DorriTix.Updater.Client.ViewModels;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Authorization;
using DorriTix.Updater.Client.Services.Models.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Serilog;
using ILogger = Serilog.ILogger;
using Splat;

namespace DorriTix.Updater.Client;

/// <summary>
/// One instance at a time: a later start hands its sign-in link, or a request to show the window,
/// to the first one and quits. The program quits only through its Quit commands.
/// </summary>
public partial class App
{
    private IHost? _host;
    private MutexResource? _mutex;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        _host = Host.CreateDefaultBuilder()
            .UseContentRoot(AppContext.BaseDirectory)
            .ConfigureServices((context, services) => services.AddClient(context.Configuration))
            .Build();
        var services = _host.Services;
        var logger = services.GetRequiredService<ILogger>();
        var uriScheme = services.GetRequiredService<IOptions<UriSchemeOption>>().Value;

        IMutexBuilder mutexBuilder = new MutexBuilder
        {
            MutexId = "JalmeTraBOX.Updater.Mutex",
            WhenNotFirstInstance = (_, _) =>
            {
                var link = e.Args.FirstOrDefault(a => a.StartsWith(uriScheme.Name + ":", StringComparison.OrdinalIgnoreCase));
                if (link is not null)
                {
                    AuthCode.Set(link);
                }
                else
                {
                    services.GetRequiredService<IDuplicateWindowOpenObserver>().SetOpenRequested();
                }
            }
        };
        _mutex = MutexResource.Create(logger, mutexBuilder.MutexId, global: mutexBuilder.IsGlobal);
        if (!_mutex.IsLocked)
        {
            mutexBuilder.WhenNotFirstInstance(services.GetRequiredService<IHostEnvironment>(), logger);
            // Both hand-overs are sent in the background; give them time before quitting.
            await Task.Delay(TimeSpan.FromSeconds(5));
            Shutdown();
            return;
        }

        UriSchemeRegistration.Create(new Uri(uriScheme.Name + ":"), uriScheme.Description);
        services.GetRequiredService<IDuplicateWindowOpenObserver>().StartObserving();
        services.GetRequiredService<IProcessesObserver>().InitializeProcessesObserving();

        // The tray window loads once, so that its bindings are made, and stays hidden.
        var mainWindow = services.GetRequiredService<MainWindow>();
        mainWindow.ViewModel = services.GetRequiredService<MainVm>();
        mainWindow.ShowInTaskbar = false;
        mainWindow.WindowState = WindowState.Minimized;
        mainWindow.Show();
        mainWindow.Hide();

        // ReactiveUI registers its defaults when it first starts, which the tray window did; the
        // view locator that takes views from the services comes after them.
        Locator.CurrentMutable.RegisterConstant(services.GetRequiredService<IViewLocator>(), typeof(IViewLocator));

        // The host window's model listens to the sign-in result, so it comes first.
        services.GetRequiredService<IWindowDisplay>().ShowHostWindow();
        services.GetRequiredService<AuthVm>().Authorized.OnNext(
            await services.GetRequiredService<TokenService>().TryAuthorizeFromCache());
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _host?.Dispose();
        _mutex?.Dispose();
        base.OnExit(e);
    }
}
