// Stand-in for the ReactiveUI.WPF package (not served here): only what the client's views use.
using System.Windows;

namespace ReactiveUI;

/// <summary>
/// Binds a bool to a Visibility: true is Visible, false is Collapsed.
/// </summary>
public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
{
    public int GetAffinityForObjects(Type fromType, Type toType) =>
        fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;

    public bool TryConvert(object? from, Type toType, object? conversionHint, out object? result)
    {
        result = from is true ? Visibility.Visible : Visibility.Collapsed;
        return from is bool;
    }
}
