// Stand-in for the Notifications.Wpf.Core package (not served here): only what this program calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Notifications.Wpf.Core.Controls;

namespace Notifications.Wpf.Core;

/// <summary>
/// Shows each notice as a small borderless window stacked at its corner of the work area; a notice
/// closes after its time, or on a click that first runs onClick.
/// </summary>
public class NotificationManager(NotificationPosition position)
{
    private const double Width = 320;
    private const double Height = 90;
    private const double Gap = 8;

    private readonly Dictionary<Guid, Window> _windows = [];

    public Task ShowAsync(NotificationContent content, TimeSpan? expirationTime = null, Action? onClick = null) =>
        ShowAsync(Guid.NewGuid(), content, expirationTime, onClick);

    public Task ShowAsync(Guid id, NotificationContent content, TimeSpan? expirationTime = null, Action? onClick = null) =>
        OnDispatcher(() =>
        {
            var window = CreateWindow(content);
            window.MouseLeftButtonUp += (_, _) =>
            {
                onClick?.Invoke();
                window.Close();
            };
            window.Closed += (_, _) => _windows.Remove(id);
            Place(window, _windows.Count);
            _windows[id] = window;
            window.Show();

            var timer = new DispatcherTimer { Interval = expirationTime ?? TimeSpan.FromSeconds(5) };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                window.Close();
            };
            timer.Start();
        });

    public Task CloseAsync(Guid id) => OnDispatcher(() =>
    {
        if (_windows.TryGetValue(id, out var window))
        {
            window.Close();
        }
    });

    public Task CloseAllAsync() => OnDispatcher(() =>
    {
        foreach (var window in _windows.Values.ToList())
        {
            window.Close();
        }
    });

    private static Task OnDispatcher(Action action) => Application.Current.Dispatcher.InvokeAsync(action).Task;

    /// <summary>
    /// The slot comes from how many notices are open when this one is shown, and an open notice
    /// never moves, so a notice that closes leaves its gap. In the package, the notices sit in one
    /// stacked area that closes up when one of them goes.
    /// </summary>
    private void Place(Window window, int index)
    {
        var area = SystemParameters.WorkArea;
        var shift = index * (Height + Gap);
        var isLeft = position is NotificationPosition.TopLeft or NotificationPosition.BottomLeft;
        var isTop = position is NotificationPosition.TopLeft or NotificationPosition.TopRight;
        window.Left = isLeft ? area.Left + Gap : area.Right - Width - Gap;
        window.Top = isTop ? area.Top + Gap + shift : area.Bottom - Height - Gap - shift;
    }

    private static Window CreateWindow(NotificationContent content)
    {
        var accent = content.Type switch
        {
            NotificationType.Success => Brushes.SeaGreen,
            NotificationType.Warning => Brushes.DarkOrange,
            NotificationType.Error => Brushes.Firebrick,
            _ => Brushes.SteelBlue
        };
        var text = new StackPanel { Margin = new Thickness(12) };
        text.Children.Add(new TextBlock { Text = content.Title, FontWeight = FontWeights.Bold, Foreground = Brushes.White });
        text.Children.Add(new TextBlock { Text = content.Message, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White });
        return new Window
        {
            Width = Width,
            Height = Height,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            ShowActivated = false,
            Topmost = true,
            Background = accent,
            Content = text
        };
    }
}
