/*
 * Reads and writes installed tool data by name: presence, optionally at one version, uninstaller
 * path and installed version.
 */
using System;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IToolsRegedit
{
    bool CheckInstallTool(string name, string version = null);
    string GetUninstallToolPathExe(string name);
    Version GetInstallToolVersion(string name);
    void SetInstallToolVersion(string name, Version version);
}
