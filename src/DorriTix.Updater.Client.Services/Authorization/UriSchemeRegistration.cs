/*
 * Registers a custom URI scheme for the current user under Software\Classes, so the shell starts
 * this app's exe with the URI as its argument.
 */
using Microsoft.Win32;
using System;
using System.Reflection;

namespace DorriTix.Updater.Client.Services.Authorization;

public static class UriSchemeRegistration
{
    /// <summary>
    /// Создает поддержку кастомного протокола для приложения.
    /// </summary>
    /// <param name="schemeUri">Протокол.</param>
    /// <param name="displayName">Отображаемое имя.</param>
    public static void Create(Uri schemeUri, string displayName)
    {
        var location = Assembly.GetCallingAssembly().Location;
        // Expects the exe beside the dll with the same name, so Updater.dll becomes Updater.exe. A
        // location without .dll is left unchanged.
        var exePath = location.Replace(".dll", ".exe");

        using var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\" + schemeUri.Scheme);

        if (key is null)
        {
            return;
        }

        // The default value starting with "URL:" and the empty "URL Protocol" value mark the key
        // as a URL protocol handler.
        key.SetValue(string.Empty, "URL:" + displayName);
        key.SetValue("URL Protocol", string.Empty);

        using var icon = key.CreateSubKey("DefaultIcon");

        icon?.SetValue(string.Empty, exePath + ",1");

        using var command = key.CreateSubKey(@"shell\open\command");

        if (command is null)
        {
            return;
        }

        // Windows puts the full URI in place of %1. The quotes keep a path or URI with spaces as
        // one argument.
        command.SetValue(string.Empty, "\"" + exePath + "\" \"%1\"");
    }
}
