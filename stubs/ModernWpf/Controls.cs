// Stand-in for the ModernWpfUI package (not served here): only what the client's XAML and code use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]

namespace ModernWpf.Controls;

/// <summary>
/// An on/off switch with a header, drawn as a check box.
/// </summary>
public class ToggleSwitch : CheckBox
{
    /// <summary>
    /// Here the switch is a CheckBox whose IsChecked and IsOn are kept in step both ways, and whose
    /// Header is shown as its Content. ModernWpf's ToggleSwitch is a control of its own, with a
    /// track, a thumb and a Toggled event, none of which this stub has.
    /// </summary>
    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(nameof(IsOn), typeof(bool),
        typeof(ToggleSwitch), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((ToggleSwitch)d).IsChecked = (bool)e.NewValue));

    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object),
        typeof(ToggleSwitch), new PropertyMetadata(null, (d, e) => ((ToggleSwitch)d).Content = e.NewValue));

    public ToggleSwitch()
    {
        Checked += (_, _) => IsOn = true;
        Unchecked += (_, _) => IsOn = false;
    }

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    public object? Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }
}

/// <summary>
/// Content that opens in a pop-up under the button it is attached to through FlyoutService.
/// </summary>
[ContentProperty(nameof(Content))]
public class Flyout : FrameworkElement
{
    private readonly Popup _popup = new() { StaysOpen = false, Placement = PlacementMode.Bottom, AllowsTransparency = true };

    public UIElement? Content { get; set; }

    internal void ShowAt(FrameworkElement target)
    {
        _popup.Child ??= new Border
        {
            Child = Content,
            Padding = new Thickness(8),
            Background = SystemColors.WindowBrush,
            BorderBrush = SystemColors.ActiveBorderBrush,
            BorderThickness = new Thickness(1)
        };
        _popup.PlacementTarget = target;
        _popup.IsOpen = true;
    }

    public void Hide() => _popup.IsOpen = false;
}

public static class FlyoutService
{
    public static readonly DependencyProperty FlyoutProperty = DependencyProperty.RegisterAttached("Flyout", typeof(Flyout),
        typeof(FlyoutService), new PropertyMetadata(null, OnFlyoutChanged));

    public static Flyout? GetFlyout(DependencyObject element) => (Flyout?)element.GetValue(FlyoutProperty);

    public static void SetFlyout(DependencyObject element, Flyout? value) => element.SetValue(FlyoutProperty, value);

    private static void OnFlyoutChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        if (element is ButtonBase button && e.OldValue is null)
        {
            button.Click += (_, _) => GetFlyout(button)?.ShowAt(button);
        }
    }
}

/// <summary>
/// A busy indicator, shown while IsActive.
/// </summary>
public class ProgressRing : ProgressBar
{
    /// <summary>
    /// A thin indeterminate bar 4 units high stands in for the ring, and IsActive only switches
    /// IsIndeterminate, so an inactive bar stays on screen as an empty bar. ModernWpf's
    /// ProgressRing draws a spinning ring and hides it while inactive.
    /// </summary>
    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool),
        typeof(ProgressRing), new PropertyMetadata(false, (d, e) => ((ProgressRing)d).IsIndeterminate = (bool)e.NewValue));

    public ProgressRing()
    {
        Height = 4;
        VerticalAlignment = VerticalAlignment.Center;
    }

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }
}

/// <summary>
/// A stack panel that leaves Spacing between its children.
/// </summary>
public class SimpleStackPanel : StackPanel
{
    public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(nameof(Spacing), typeof(double),
        typeof(SimpleStackPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public double Spacing
    {
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    protected override Size MeasureOverride(Size constraint)
    {
        var size = base.MeasureOverride(constraint);
        var gaps = Spacing * Math.Max(0, InternalChildren.Cast<UIElement>().Count(c => c.Visibility != Visibility.Collapsed) - 1);
        return Orientation == Orientation.Horizontal ? new Size(size.Width + gaps, size.Height) : new Size(size.Width, size.Height + gaps);
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        var offset = 0.0;
        foreach (UIElement child in InternalChildren)
        {
            if (child.Visibility == Visibility.Collapsed)
            {
                continue;
            }

            var horizontal = Orientation == Orientation.Horizontal;
            var length = horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
            child.Arrange(horizontal
                ? new Rect(offset, 0, length, arrangeSize.Height)
                : new Rect(0, offset, arrangeSize.Width, length));
            offset += length + Spacing;
        }

        return arrangeSize;
    }
}

/// <summary>
/// A button drawn as a link.
/// </summary>
public class HyperlinkButton : Button
{
    /// <summary>
    /// This gives only the look of a link. There is no NavigateUri, which ModernWpf's
    /// HyperlinkButton opens on click, so a click here only raises Click.
    /// </summary>
    public HyperlinkButton()
    {
        Foreground = SystemColors.HotTrackBrush;
        Background = Brushes.Transparent;
        BorderThickness = new Thickness(0);
        Cursor = System.Windows.Input.Cursors.Hand;
    }
}

/// <summary>
/// One radio button an item, each shown as the item's text; SelectedItem is the checked one.
/// </summary>
public class RadioButtons : ItemsControl
{
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object),
        typeof(RadioButtons), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((RadioButtons)d).CheckSelected()));

    private readonly string _group = Guid.NewGuid().ToString();

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    protected override DependencyObject GetContainerForItemOverride() => new RadioButton { GroupName = _group };

    protected override bool IsItemItsOwnContainerOverride(object item) => false;

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        var button = (RadioButton)element;
        // Each item is shown as its ToString text, and the base method is not called, so an
        // ItemTemplate or DisplayMemberPath set on the control has no effect here, unlike in
        // ModernWpf's RadioButtons.
        button.Content = item.ToString();
        button.IsChecked = Equals(item, SelectedItem);
        button.Checked += (_, _) => SelectedItem = item;
    }

    private void CheckSelected()
    {
        foreach (var item in Items)
        {
            if (ItemContainerGenerator.ContainerFromItem(item) is RadioButton button)
            {
                button.IsChecked = Equals(item, SelectedItem);
            }
        }
    }
}

/// <summary>
/// Turns the modern window look on or off; here it only marks the window.
/// </summary>
public static class WindowHelper
{
    public static readonly DependencyProperty UseModernWindowStyleProperty = DependencyProperty.RegisterAttached(
        "UseModernWindowStyle", typeof(bool), typeof(WindowHelper), new PropertyMetadata(false));

    public static bool GetUseModernWindowStyle(Window window) => (bool)window.GetValue(UseModernWindowStyleProperty);

    public static void SetUseModernWindowStyle(Window window, bool value) => window.SetValue(UseModernWindowStyleProperty, value);
}
