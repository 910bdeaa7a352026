/*
 * Shows an enum value as the text of its Description attribute, and maps such text back to an enum
 * value by searching every member of the target enum type.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Linq;
using System.Windows.Data;


namespace DorriTix.Updater.Client.View.Convertors;

public class EnumDescriptionToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is null ? DependencyProperty.UnsetValue : GetEnumDescription(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value or a non-enum target gives UnsetValue. When several members share a
        // description, or lack one and the text is empty, the first in Enum.GetValues order wins.
        if (value is not null && targetType.IsEnum)
        {
            foreach (var enumValue in Enum.GetValues(targetType))
            {
                var description = GetEnumDescription(enumValue);
                if (value.Equals(description))
                    return enumValue;
            }
        }

        return DependencyProperty.UnsetValue;
    }

    private static string GetEnumDescription(object value)
    {
        // Finds the member's field by name and reads its Description attribute; a member without
        // one gives an empty string.
        return value.GetType().GetField(value.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().Select(attribute => attribute.Description)
                   .FirstOrDefault()
               ?? string.Empty;
    }
}
