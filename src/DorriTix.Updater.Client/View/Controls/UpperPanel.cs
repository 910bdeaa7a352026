/*
 * Builds a title bar from code: a close button docked right, then the product name, and a mouse
 * handler that drags the window. Command and CommandParameter are dependency properties, so XAML
 * can bind them like a button's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorriTix.Updater.Client.Services.Models;

namespace DorriTix.Updater.Client.View.Controls;

/// <summary>
/// The host window's title bar: dragging it moves the window, and its close button runs Command
/// with CommandParameter, or with the window when no parameter is set.
/// </summary>
public class UpperPanel : DockPanel
{
    /// <summary>
    /// A dependency property, so the owner window can bind the close action.
    /// </summary>
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(UpperPanel));

    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(UpperPanel));

    public UpperPanel()
    {
        Background = SystemColors.ControlBrush;
        var close = new Button { Content = "✕", Width = 32, Background = System.Windows.Media.Brushes.Transparent, BorderThickness = new Thickness(0) };
        // Window.GetWindow finds the window that holds the panel, so a bound command without a
        // parameter receives that window.
        close.Click += (_, _) => Command?.Execute(CommandParameter ?? Window.GetWindow(this));
        // The button is docked and added before the title; the DockPanel fills the remaining space
        // with its last child, the title text.
        SetDock(close, Dock.Right);
        Children.Add(close);
        Children.Add(new TextBlock { Text = Constants.ProductName, Margin = new Thickness(8, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center });
        MouseLeftButtonDown += (_, e) =>
        {
            // WPF's DragMove throws unless the left button is down, hence the check.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                Window.GetWindow(this)?.DragMove();
            }
        };
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }
}
