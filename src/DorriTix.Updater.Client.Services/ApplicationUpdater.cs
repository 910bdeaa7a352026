/*
 * Checks a configured URL for newer releases of the running application with AutoUpdater.NET and
 * reports the results through Rx subjects. The constructor sets AutoUpdater's static flags,
 * subscribes to its static CheckForUpdateEvent and records a fresh install through
 * CheckUpdateApplication. Start runs AutoUpdater.Start on a timer. The event handler keeps the
 * returned update info and pushes Released(true) when the remote version is above the one stored
 * through IToolsRegedit, or Released(false) on a check error. Update then downloads using the kept
 * info and pushes Downloaded on success.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AutoUpdaterDotNET;
using Microsoft.Extensions.Options;
using Polly.Retry;
using Polly;
using JalmeTra.Updater.Dto;
using Serilog;
using System.Xml.Serialization;
using DorriTix.Updater.Client.Services.Models;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models.Options;

namespace DorriTix.Updater.Client.Services;

public class ApplicationUpdater : IApplicationUpdater
{
    private readonly ILogger _logger;
    private readonly IToolsRegedit _toolsRegedit;
    private readonly UpdaterOption _updater;
    /// <summary>
    /// Retries only a false result, waiting 2 seconds before each of up to three retries. A
    /// download therefore gets at most four attempts and blocks the calling thread about 6 seconds
    /// in the worst case. Exceptions are not retried.
    /// </summary>
    private readonly RetryPolicy<bool> _retryPolicyNeedsTrueResponse;


    private static readonly string? ApplicationName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;

    private static readonly Version CurrentVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName()
        .Version;

    private UpdateInfoEventArgs _updateInfoEventArgs;

    /// <summary>
    /// The replay buffers of one let a late subscriber still receive the latest result. Downloaded
    /// keeps no history, so only current subscribers see it.
    /// </summary>
    public ReplaySubject<bool> Released { get; } = new(1);
    public ReplaySubject<Version> Success { get; } = new(1);
    public Subject<System.Reactive.Unit> Downloaded { get; } = new();

    public ApplicationUpdater(ILogger logger, IToolsRegedit toolsRegedit, IOptions<UpdaterOption> updaterOption)
    {
        _logger = logger;
        _toolsRegedit = toolsRegedit;
        _updater = updaterOption.Value;
        _retryPolicyNeedsTrueResponse = Policy
            .HandleResult<bool>(b => b == false)
            .WaitAndRetry(new[]
            {
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(2)
            });

        AutoUpdater.RunUpdateAsAdmin = false;
        AutoUpdater.ClearAppDirectory = false;

        AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;

        CheckUpdateApplication();

    }

    public void Start()
    {
        // The subscription is not kept, so the timer cannot be stopped from here, and each extra
        // Start call adds another timer.
        Observable.Timer(TimeSpan.FromSeconds(_updater.DueTime), TimeSpan.FromSeconds(_updater.Period))
            .Subscribe(_ =>
            {
                CheckUpdate();
            });
    }

    public void Update()
    {
        try
        {
            // If every attempt returns false, Execute yields false and Downloaded is not raised.
            // An exception goes to the catch and is only logged.
            if (_retryPolicyNeedsTrueResponse.Execute(() => AutoUpdater.DownloadUpdate(_updateInfoEventArgs)))
            {
                Downloaded.OnNext(System.Reactive.Unit.Default);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Ошибка при обновлении приложения.");
        }
    }

    private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
    {
        if (args.Error == null)
        {
            if (args.IsUpdateAvailable)
            {
                Version.TryParse(args.CurrentVersion, out var remoteVersion);
                // An unparsable version string leaves remoteVersion null, and the check ends
                // without pushing anything on Released.
                if (remoteVersion is null)
                {
                    return;
                }

                // The remote version is compared with the stored version, not with the running
                // assembly's version.
                if (!CheckNeedUpdate(remoteVersion)) 
                    return;

                _updateInfoEventArgs = args;
                Released.OnNext(true);
            }
        }
        else
        {
            Released.OnNext(false);
            _logger.Error(args.Error, "Ошибка при проверке обновления приложения.");
        }
    }

    private void CheckUpdate()
    {
        AutoUpdater.Start(_updater.Url);
    }

    private bool CheckNeedUpdate(Version version)
    {
        try
        {
            var appVersion = GetApplicationVersion();
            return appVersion < version; 
        }
        catch (Exception e)
        {
            _logger.Error(e, "Ошибка при проверке обновления приложения.");
            return false;
        }
        
    }

    /// <summary>
    /// Проверяет и устанавливает текущую версию приложения
    /// </summary>
    private void CheckUpdateApplication()
    {
        if (!CheckNeedUpdate(CurrentVersion)) return;
        Success.OnNext(CurrentVersion);
        SetApplicationVersion(CurrentVersion);
    }

    private Version GetApplicationVersion()
    {
        return _toolsRegedit.GetInstallToolVersion(ApplicationName);
    }

    private void SetApplicationVersion(Version version)
    {
        _toolsRegedit.SetInstallToolVersion(ApplicationName, version);
    }
}
