/*
 * Shared constants: the product name and the update button caption built from it, role names, the
 * Windows uninstall registry subkey and this assembly's version.
 */
namespace DorriTix.Updater.Client.Services.Models;

public static class Constants
{
    public const string ProductName = "JalmeTra BOX";

    public static readonly string UpdateButtonName=$"ОБНОВИТЬ {ProductName.ToUpper()}";

    public const string TesterRole = "Tester";

    public const string AdminRole = "Admin";

    public const char DoubleQuotes = '"';

    public const string SubKeyInstallTools = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>
    /// Null if the assembly name carries no version.
    /// </summary>
    public static readonly string Version = typeof(Constants).Assembly.GetName().Version?.ToString();
}
