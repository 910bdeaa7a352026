/*
 * Units in ascending order. Each value's number is the power of 1024 that ConvertTo divides by.
 */
namespace DorriTix.Updater.Client.Services.Enums;

public enum SizeUnits
{
    Byte,
    Kb,
    Mb,
    Gb,
    Tb
}
