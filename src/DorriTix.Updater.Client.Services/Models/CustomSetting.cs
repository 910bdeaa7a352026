/*
 * User settings for automatic updating, whether notifications are shown, and their on-screen
 * position.
 */
using Notifications.Wpf.Core.Controls;

namespace DorriTix.Updater.Client.Services.Models;

public class CustomSetting
{
    public bool AutoUpdate { get; set; }

    public bool ShowNotification { get; set; }

    public NotificationPosition NotificationPosition { get; set; }
}
