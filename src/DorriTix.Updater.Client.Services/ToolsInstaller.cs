/*
 * Runs installer and uninstaller executables on the thread pool with silent, no-restart arguments
 * and waits for each to finish. A nonzero exit code faults the returned Task with an
 * InvalidOperationException, and a missing file completes it without doing anything. Installs wait
 * on one lock and uninstalls on another, so at most one of each runs at a time.
 */
using System.Diagnostics;
using DorriTix.Updater.Client.Services.Abstractions;

namespace DorriTix.Updater.Client.Services;

/// <inheritdoc />
public class ToolsInstaller : IToolsInstaller
{
    private const string InstallError = "Не удалось установить пакет.";
    private const string UninstallError = "Не удалось удалить пакет.";

    private readonly object _installLocker = new();
    private readonly object _uninstallLocker = new();

    /// <inheritdoc />
    public Task Install(string packagePath)
    {
        return Task.Run(() => RunInstall(packagePath, InstallError));
    }

    /// <inheritdoc />
    public Task Uninstall(string uninstallPackagePath)
    {
        return Task.Run(() => RunUninstall(uninstallPackagePath, UninstallError));
    }

    private void RunInstall(string path, string errorMessage)
    {
        lock (_installLocker)
        {
            if (!File.Exists(path))
                return;

            SharedOperation(path, errorMessage);
        }
    }

    private void RunUninstall(string path, string errorMessage)
    {
        lock (_uninstallLocker)
        {
            if (!File.Exists(path))
                return;

            SharedOperation(path, errorMessage);
        }
    }

    private void SharedOperation(string path, string errorMessage)
    {
        using var process = new Process();
        var startInfo = new ProcessStartInfo
        {
            FileName = path,
            Arguments = "/VERYSILENT /NORESTART",
            UseShellExecute = true
        };

        process.StartInfo = startInfo;
        process.Start();

        // Blocks the pool thread while the lock is held; ExitCode can be read only after the
        // process has exited.
        process.WaitForExit();

        if (process.ExitCode != 0)
            throw new InvalidOperationException(errorMessage);
    }
}
