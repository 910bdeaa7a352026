/*
 * Shows desktop toast notifications through a Notifications.Wpf.Core NotificationManager, each
 * titled with the product name and typed as information, success, warning or error. Display times
 * come from NotificationOption and are read as milliseconds on every call, so changed option
 * values apply to later notices. The manager is built with the position from the application
 * setting and replaced by SetAreaPosition, and Close and CloseAll go to whichever instance is
 * current. The Show methods are async void, so callers cannot await them and an exception from
 * ShowAsync is not returned to them.
 */
using Microsoft.Extensions.Options;
using Notifications.Wpf.Core;
using Notifications.Wpf.Core.Controls;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models;
using DorriTix.Updater.Client.Services.Models.Options;

namespace DorriTix.Updater.Client.Services;

public class ApplicationNotification : IApplicationNotification
{
    private readonly IOptions<NotificationOption> _notificationOptions;
    private NotificationManager _notificationManager;
    /// <summary>
    /// Holds the messages already shown with ignoreSameMessages set. Entries are never removed, so
    /// such a message stays suppressed for the rest of this instance's life.
    /// </summary>
    private readonly HashSet<string> _messageHash = new();

    public ApplicationNotification(IApplicationSetting applicationSetting, IOptions<NotificationOption> notificationOptions)
    {
        _notificationOptions = notificationOptions;
        _notificationManager = new NotificationManager(
            applicationSetting.Value.NotificationPosition);
    }

    /// <summary>
    /// Notices shown after this call appear at the new corner; those already shown stay where
    /// they are.
    /// </summary>
    public void SetAreaPosition(NotificationPosition position)
    {
        _notificationManager = new NotificationManager(position);
    }

    public async void ShowInfo(string message, TimeSpan? expirationTime = null,
        bool ignoreSameMessages = false)
    {
        // Only calls that pass true check or fill the set. A call with false always shows, even
        // for a message seen before.
        if (ignoreSameMessages)
        {
            if (_messageHash.Contains(message))
            {
                return;
            }

            // The message is recorded before it is shown, so a second identical call made while
            // the first is still displaying is skipped too.
            _messageHash.Add(message);
        }


        await _notificationManager.ShowAsync(new NotificationContent
        {
            Title = Constants.ProductName,
            Message = message,
            Type = NotificationType.Information,
        },
        expirationTime: expirationTime ?? TimeSpan.FromMilliseconds(_notificationOptions.Value.InfoExpirationTime));
    }
    public async void ShowInfo(string message, Action okClick, TimeSpan? expirationTime = null)
    {
        await _notificationManager.ShowAsync(new NotificationContent
        {
            Title = Constants.ProductName,
            Message = message,
            Type = NotificationType.Information
        },
        expirationTime: expirationTime ?? TimeSpan.FromMilliseconds(_notificationOptions.Value.InfoExpirationTime),
        onClick: okClick);
    }
    /// <summary>
    /// The caller-supplied guid identifies this notice so it can be closed later with Close(guid).
    /// </summary>
    public async void ShowInfo(Guid guid, string message, TimeSpan? expirationTime = null)
    {
        await _notificationManager.ShowAsync(guid, new NotificationContent
        {
            Title = Constants.ProductName,
            Message = message,
            Type = NotificationType.Information
        },
        expirationTime: expirationTime ?? TimeSpan.FromMilliseconds(_notificationOptions.Value.InfoExpirationTime));
    }
    /// <summary>
    /// Success, warning and error notices take their duration only from options and have no
    /// per-call override.
    /// </summary>
    public async void ShowSuccess(string data)
    {
        await _notificationManager.ShowAsync(new NotificationContent
        {
            Title = Constants.ProductName,
            Message = data,
            Type = NotificationType.Success
        },
        expirationTime: TimeSpan.FromMilliseconds(_notificationOptions.Value.SuccessExpirationTime));

    }
    public async void ShowWarning(string data)
    {
        await _notificationManager.ShowAsync(new NotificationContent
        {
            Title = Constants.ProductName,
            Message = data,
            Type = NotificationType.Warning
        },
        expirationTime: TimeSpan.FromMilliseconds(_notificationOptions.Value.WarningExpirationTime));

    }
    public async void ShowError(string data)
    {
        await _notificationManager.ShowAsync(new NotificationContent
        {
            Title = Constants.ProductName,
            Message = data,
            Type = NotificationType.Error
        },
        expirationTime: TimeSpan.FromMilliseconds(_notificationOptions.Value.ErrorExpirationTime));

    }
    public Task Close(Guid guid)
    {
        return _notificationManager.CloseAsync(guid);
    }

    public Task CloseAll()
    {
        return _notificationManager.CloseAllAsync();
    }
}
