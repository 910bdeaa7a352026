/*
 * Scans for one tool by name and returns its install information.
 */
using DorriTix.Updater.Client.Services.Models;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IToolsScanner
{
    ToolInstallInfo Scan(string toolName);
}
