/*
 * Distinguishes the two tool kinds, App and Cmd, by value.
 */
namespace DorriTix.Updater.Client.Services.Enums;

public enum ToolType
{
    App,
    Cmd
}
