/*
 * Maps a bound value to Visibility and back, so XAML can show or hide an element by a bool.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DorriTix.Updater.Client.Extensions;

namespace DorriTix.Updater.Client.Helpers;

/// <summary>
/// XAML form of BooleanToVisibility: true is Visible, false is Collapsed.
/// </summary>
[ValueConversion(typeof(bool), typeof(Visibility))]
public class BooleanToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Any value that is not a boxed true, null included, is treated as false.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (value is true).BooleanToVisibility();

    /// <summary>
    /// Hidden, Collapsed and any value that is not a Visibility all convert back to false.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is Visibility.Visible;
}
