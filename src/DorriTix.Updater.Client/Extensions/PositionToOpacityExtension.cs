/*
 * Gives full opacity to the notification position that matches the current one, and half opacity
 * otherwise.
 */
using Notifications.Wpf.Core.Controls;

namespace DorriTix.Updater.Client.Extensions;

public static class PositionToOpacityExtension
{
    public static double PositionToOpacity(this NotificationPosition notificationPosition, NotificationPosition currentPosition)
    {
        return notificationPosition == currentPosition ? 1 : .5;
    }
}
