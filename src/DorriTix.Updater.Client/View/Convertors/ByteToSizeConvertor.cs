/*
 * Formats a bound long byte count by passing it to the ConvertTo extension, with the converter
 * parameter as the size unit.
 */
using System.Globalization;
using System.Windows.Data;
using Enums = DorriTix.Updater.Client.Services.Enums;
using DorriTix.Updater.Client.Services.Extensions;

namespace DorriTix.Updater.Client.View.Convertors;

[ValueConversion(typeof(long), typeof(string))]
public class ByteToSizeConvertor : IValueConverter
{
    /// <summary>
    /// With no parameter the value passes through unchanged, and a null value gives null; otherwise
    /// the value must be a boxed long and the parameter a SizeUnits, or the casts throw.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        parameter is null ? value : value is null ? null : ((long)value).ConvertTo((Enums.SizeUnits)parameter);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value;
}
