/*
 * Lets a caller close a view without knowing its concrete type.
 */
namespace DorriTix.Updater.Client.View.Abstractions;

public interface IClosable
{
    void Close();
}
