/*
 * Contract for bringing the application's host window into view.
 */
namespace DorriTix.Updater.Client.Abstractions;

public interface IWindowDisplay
{
    void ShowHostWindow();
}
