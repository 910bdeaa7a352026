using System.Windows.Controls;

namespace DorriTix.Updater.Client.View.Controls;

/// <summary>
/// The button that removes an installed tool.
/// </summary>
public class DeleteToolButton : Button
{
    public DeleteToolButton()
    {
        Content = "Удалить";
        ToolTip = "Удалить инструмент";
    }
}
