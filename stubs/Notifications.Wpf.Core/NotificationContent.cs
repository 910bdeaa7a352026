// Stand-in for the Notifications.Wpf.Core package (not served here): only what this program calls.
namespace Notifications.Wpf.Core;

public enum NotificationType
{
    Information,
    Success,
    Warning,
    Error
}

public class NotificationContent
{
    public string? Title { get; set; }

    public string? Message { get; set; }

    public NotificationType Type { get; set; }
}
