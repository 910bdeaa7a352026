/*
 * Lets a caller hide a view without knowing its concrete type.
 */
namespace DorriTix.Updater.Client.View.Abstractions;

public interface IHidable
{
    void Hide();
}
