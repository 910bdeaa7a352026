/*
 * Maps booleans to WPF Visibility: true shows the element, while false collapses it by default or
 * hides it and keeps its layout space. The inverting form collapses on true.
 */
using System.Windows;

namespace DorriTix.Updater.Client.Extensions;

public static class BooleanToVisibilityExtension
{
    public static Visibility BooleanToVisibility(this bool state, bool collapse = true)
    {
        var visibilityFalse = collapse ? Visibility.Collapsed : Visibility.Hidden;
        
        return state ? Visibility.Visible : visibilityFalse;
    }

    public static Visibility BooleanToVisibilityInverting(this bool state)
    {
        return state
            ? Visibility.Collapsed
            : Visibility.Visible;
    }
}
