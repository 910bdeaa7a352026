/*
 * Declares the notification surface: placing the message area, info messages with optional expiry,
 * duplicate suppression or an OK callback, plus success, warning and error messages.
 */
using Notifications.Wpf.Core.Controls;
using System;
using System.Threading.Tasks;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IApplicationNotification
{
    void SetAreaPosition(NotificationPosition position);
    void ShowInfo(string message, TimeSpan? expirationTime = default, bool ignoreSameMessages = false);
    void ShowInfo(string message, Action okClick, TimeSpan? expirationTime = default);
    /// <summary>
    /// The Guid given here is the key that Close(Guid) later takes.
    /// </summary>
    void ShowInfo(Guid guid, string message, TimeSpan? expirationTime = default);
    void ShowSuccess(string data);
    void ShowWarning(string data);
    void ShowError(string data);
    Task Close(Guid guid);
    Task CloseAll();
}
