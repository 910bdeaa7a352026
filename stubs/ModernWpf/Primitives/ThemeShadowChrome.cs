// Stand-in for the ModernWpfUI package (not served here): only what the client's XAML uses.
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace ModernWpf.Controls.Primitives;

/// <summary>
/// Draws a soft shadow under its child.
/// </summary>
public class ThemeShadowChrome : Decorator
{
    public ThemeShadowChrome()
    {
        Effect = new DropShadowEffect { BlurRadius = 8, ShadowDepth = 2, Opacity = 0.3 };
    }
}
