// Stand-in for the Notifications.Wpf.Core package (not served here): only what this program calls.
namespace Notifications.Wpf.Core.Controls;

/// <summary>
/// The corner of the work area where notices appear.
/// </summary>
public enum NotificationPosition
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
