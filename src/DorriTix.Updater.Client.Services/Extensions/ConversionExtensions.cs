/*
 * Formats a byte count in a size unit with two decimals. For example, 1536 as Kb gives 1.50 in the
 * current culture's decimal format.
 */
using DorriTix.Updater.Client.Services.Enums;
using System;

namespace DorriTix.Updater.Client.Services.Extensions;

public static class ConversionExtensions
{
    public static string ConvertTo(this long value, SizeUnits sizeUnits)
    {
        return (value / Math.Pow(1024.0, (long)sizeUnits)).ToString("0.00");
    }
}
