// Stand-in for the ModernWpfUI package (not served here): the theme brush that the client's XAML
// takes as a dynamic resource.
using System.Windows;
using System.Windows.Media;

namespace ModernWpf;

/// <summary>
/// The theme's resources, to be merged into the application's resources.
/// </summary>
public class ThemeResources : ResourceDictionary
{
    public ThemeResources()
    {
        this["SystemControlHighlightAccentBrush"] = new SolidColorBrush(Color.FromRgb(0x00, 0x78, 0xD4));
    }
}
