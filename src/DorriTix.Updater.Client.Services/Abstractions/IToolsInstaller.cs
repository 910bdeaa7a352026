/*
 * Installs or uninstalls a tool asynchronously from a package path.
 */
using System.Threading.Tasks;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IToolsInstaller
{
    Task Install(string installPackagePath);
    Task Uninstall(string uninstallPackagePath);
}
