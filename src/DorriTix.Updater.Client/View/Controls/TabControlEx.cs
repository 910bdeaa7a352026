using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorriTix.Updater.Client.View.Convertors;

namespace DorriTix.Updater.Client.View.Controls;

/// <summary>
/// A tab control of product boxes whose headers show each box's ProductState by its description.
/// </summary>
public class TabControlEx : TabControl
{
    public TabControlEx()
    {
        var header = new FrameworkElementFactory(typeof(TextBlock));
        header.SetBinding(TextBlock.TextProperty, new Binding("ProductState") { Converter = new EnumDescriptionToStringConverter() });
        ItemTemplate = new DataTemplate { VisualTree = header };
    }
}
