using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models;

namespace DorriTix.Updater.Client.Services;

/// <summary>
/// Detects an installed add-in through the registry by its tool name.
/// </summary>
public class ToolsScanner : IToolsScanner
{
    private readonly IToolsRegedit _toolsRegedit;

    public ToolsScanner(IToolsRegedit toolsRegedit)
    {
        _toolsRegedit = toolsRegedit;
    }

    /// <summary>
    /// Проверяем наличие плагина по коду в реестре Windows, для определения установлен ли плагин. 
    /// </summary>
    public ToolInstallInfo? Scan(string toolName)
    {
        // An add-in is reported as installed only when this check passes; otherwise the result is
        // null.
        if (_toolsRegedit.CheckInstallTool(toolName, null))
        {
            return new ToolInstallInfo(toolName,
                new VersionInfo { Version = _toolsRegedit.GetInstallToolVersion(toolName) },
                null);
        }

        return null;
    }
}
