/*
 * Reads and updates per-user uninstall registry entries under Constants.SubKeyInstallTools. An
 * entry's DisplayName is read as "<name> version <version>". The part before "version" must equal
 * the requested name or start with it followed by '_'. The part after it is the version.
 * GetInstallToolRegKey does this search for every public method, which then read the uninstaller
 * path or version, or rewrite DisplayVersion and DisplayName.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models;

namespace DorriTix.Updater.Client.Services;

public class ToolsRegedit : IToolsRegedit
{
    private const string UninstallString = "UninstallString";
    private const string DisplayVersion = "DisplayVersion";
    private const string DisplayName = "DisplayName";
    private const string VersionNotFoundMessage = "Отсутствует информация о версии установленного пакета.";

    /// <inheritdoc />
    public bool CheckInstallTool(string name, string version)
    {
        return GetInstallToolRegKey(name, version) is not null;
    }

    /// <inheritdoc />
    public string GetUninstallToolPathExe(string name)
    {
        var toolRegKey = GetInstallToolRegKey(name) 
            ?? throw new InvalidOperationException("Отсутствует путь к .exe файлу, который удаляет пакет.");

        //попытка получить значение UninstallString
        try
        {
            // The cast throws if the value is not a string; that failure, like any other read
            // failure, falls through to the cleanup below.
            var uninstallString = (string)toolRegKey.GetValue(UninstallString)!;
            
            if (!string.IsNullOrEmpty(uninstallString))
            {
                // Strips surrounding quote characters so a quoted path can be checked with
                // File.Exists.
                uninstallString = uninstallString.Trim(Constants.DoubleQuotes);

                if (File.Exists(uninstallString))
                    return uninstallString;
            }
        }
        // ignored
        catch
        {
        }

        //удаление записи об установке из реестра
        //возвращение null для последующей установки
        using var uninstallKey = Registry.CurrentUser.OpenSubKey(Constants.SubKeyInstallTools, true);

        if (uninstallKey == null)
            return null!;

        // toolRegKey.Name is the full registry path, so the child of the writable parent is found
        // by matching it as the last path segment.
        var toDeleteName = uninstallKey.GetSubKeyNames().FirstOrDefault(n => toolRegKey.Name.EndsWith(@"\" + n, StringComparison.Ordinal));

        if (!string.IsNullOrEmpty(toDeleteName))
            uninstallKey.DeleteSubKey(toDeleteName);

        return null!;
    }

    /// <inheritdoc />
    public Version GetInstallToolVersion(string name)
    {
        var versionNotFoundException = new InvalidOperationException(VersionNotFoundMessage + " name=" + name);

        var toolRegKey = GetInstallToolRegKey(name) 
                         ?? throw versionNotFoundException;

        // GetValue gives null for a missing DisplayVersion, so TryParse fails and a missing value
        // gets the same exception as a malformed one.
        if (Version.TryParse((string)toolRegKey.GetValue(DisplayVersion), out Version version))
            return version;

        throw versionNotFoundException;
    }

    /// <inheritdoc />
    public void SetInstallToolVersion(string name, Version version)
    {
        var toolRegKey = GetInstallToolRegKey(name, null, true)
                         ?? throw new InvalidOperationException($"{VersionNotFoundMessage} name={name} version={version}");

        var versionText = version.ToString();
        toolRegKey.SetValue(DisplayVersion, versionText);
        // Keeps the "<name> version <version>" form so later lookups by name still match this
        // entry.
        toolRegKey.SetValue(DisplayName, name + " version " + versionText);
    }

    private RegistryKey GetInstallToolRegKey(string name, string version = null, bool isWritable = false)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;

        using var uninstallKey = Registry.CurrentUser.OpenSubKey(Constants.SubKeyInstallTools);

        if (uninstallKey == null)
            return null;

        foreach (string subkeyName in uninstallKey.GetSubKeyNames())
        {
            RegistryKey subKey = uninstallKey.OpenSubKey(subkeyName, isWritable);

            var displayName = (string)subKey?.GetValue(DisplayName);

            if (displayName == null)
            {
                subKey?.Dispose();
                continue;
            }

            // The split is ordinal and case-sensitive; "Tool_A version 2.1" gives "Tool_A " and "
            // 2.1", which are trimmed to "Tool_A" and "2.1".
            string[] displayNameParts = displayName.Split("version", StringSplitOptions.RemoveEmptyEntries);

            if (displayNameParts.Length < 2)
            {
                subKey.Dispose();
                continue;
            }

            var subName = displayNameParts[0].Trim();
            var subVersion = displayNameParts[1].Trim();

            // A request for "Tool" matches "Tool" and "Tool_A" but not "Tools"; a given version
            // must equal the trimmed text exactly, so "2.1" does not match "2.1.0".
            if (subName.StartsWith(name, StringComparison.Ordinal) && (subName.Length == name.Length || subName[name.Length] == '_'))
            {
                if (version == null || subVersion == version)
                {
                    // The matching key is returned still open; every subkey that does not match is
                    // disposed before the loop moves on.
                    return subKey;
                }
            }

            subKey.Dispose();
        }

        return null;
    }
}
