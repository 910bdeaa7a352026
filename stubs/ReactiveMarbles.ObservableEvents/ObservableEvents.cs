// Stand-in for the ReactiveMarbles.ObservableEvents source generator (not served here): only the
// events that the client observes.
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace ReactiveMarbles.ObservableEvents;

public static class ObservableEventsExtensions
{
    public static UIElementEvents Events(this UIElement item) => new(item);
}

/// <summary>
/// The mouse events of an element, each as an observable of its event args.
/// </summary>
public class UIElementEvents(UIElement item)
{
    public IObservable<MouseEventArgs> MouseEnter => Observable.FromEvent<MouseEventHandler, MouseEventArgs>(
        handler => (_, e) => handler(e), h => item.MouseEnter += h, h => item.MouseEnter -= h);

    public IObservable<MouseEventArgs> MouseLeave => Observable.FromEvent<MouseEventHandler, MouseEventArgs>(
        handler => (_, e) => handler(e), h => item.MouseLeave += h, h => item.MouseLeave -= h);

    public IObservable<MouseButtonEventArgs> MouseDown => Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
        handler => (_, e) => handler(e), h => item.MouseDown += h, h => item.MouseDown -= h);
}
