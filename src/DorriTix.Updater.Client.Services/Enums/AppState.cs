/*
 * The three states an app can be in: installed, update available, or available to install.
 */
namespace DorriTix.Updater.Client.Services.Enums;

public enum AppState
{
    Installed,
    AvailableForUpdate,
    AvailableForInstall
}
