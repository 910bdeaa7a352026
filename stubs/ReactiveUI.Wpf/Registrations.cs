// Stand-in for the ReactiveUI.WPF package (not served here): what the client's views rely on,
// registered once when this assembly loads.
using System.Collections;
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Splat;

namespace ReactiveUI;

internal static class Registrations
{
    /// <summary>
    /// ReactiveUI.WPF adds its registrations through ReactiveUI's platform registration step, not a
    /// module initializer, so here they are in place as soon as this assembly is loaded.
    /// </summary>
    [ModuleInitializer]
    internal static void Register()
    {
        // ReactiveUI's own defaults are registered first; these come beside them.
        var scheduler = RxApp.MainThreadScheduler;
        Locator.CurrentMutable.RegisterConstant(new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        Locator.CurrentMutable.RegisterConstant(new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
        Locator.CurrentMutable.RegisterConstant(new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));
        Locator.CurrentMutable.RegisterConstant(new AutoDataTemplateBindingHook(), typeof(IPropertyBindingHook));

        if (!ModeDetector.InUnitTestRunner())
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            // The main-thread scheduler is bound to the dispatcher found when this assembly loads,
            // and takes the loading thread's own dispatcher when no Application exists yet.
            // ReactiveUI.WPF instead sets a WaitForDispatcherScheduler, which looks up the
            // dispatcher when it is first used.
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(new DispatcherSynchronizationContext(dispatcher));
        }
    }
}

/// <summary>
/// A view is active from Loaded to Unloaded, or to Closed for a window.
/// </summary>
internal class ActivationForViewFetcher : IActivationForViewFetcher
{
    public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

    public IObservable<bool> GetActivationForView(IActivatableView view)
    {
        if (view is not FrameworkElement element)
        {
            return Observable.Empty<bool>();
        }

        var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
            h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
        var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
            h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
        var closed = element is Window window
            ? Observable.FromEventPattern(h => window.Closed += h, h => window.Closed -= h).Select(_ => false)
            : Observable.Empty<bool>();
        return Observable.Merge(loaded, unloaded, closed).StartWith(element.IsLoaded).DistinctUntilChanged();
    }
}

/// <summary>
/// Changes of a dependency property (IsOn, Text, SelectedItem, ViewModel...) as observed changes,
/// so that WhenAnyValue and two-way Bind see them.
/// </summary>
internal class DependencyObjectObservableForProperty : ICreatesObservableForProperty
{
    public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
        typeof(DependencyObject).IsAssignableFrom(type) && FindProperty(type, propertyName) is not null ? 6 : 0;

    public IObservable<IObservedChange<object, object?>> GetNotificationForProperty(object sender, Expression expression,
        string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
    {
        var descriptor = DependencyPropertyDescriptor.FromProperty(FindProperty(sender.GetType(), propertyName)!, sender.GetType());
        return Observable.Create<IObservedChange<object, object?>>(observer =>
        {
            EventHandler changed = (_, _) => observer.OnNext(new ObservedChange<object, object?>(sender, expression, default));
            descriptor.AddValueChanged(sender, changed);
            return Disposable.Create(() => descriptor.RemoveValueChanged(sender, changed));
        });
    }

    private static DependencyProperty? FindProperty(Type type, string propertyName) =>
        type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            ?.GetValue(null) as DependencyProperty;
}

/// <summary>
/// An ItemsControl bound to view models, and without a template of its own, shows each item
/// through a ViewModelViewHost.
/// </summary>
internal class AutoDataTemplateBindingHook : IPropertyBindingHook
{
    private static readonly Lazy<DataTemplate> ViewModelTemplate = new(() =>
    {
        var host = new FrameworkElementFactory(typeof(ViewModelViewHost));
        host.SetBinding(ViewModelViewHost.ViewModelProperty, new Binding());
        host.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
        var template = new DataTemplate { VisualTree = host };
        template.Seal();
        return template;
    });

    public bool ExecuteHook(object? source, object target, Func<IObservedChange<object, object>[]> getCurrentViewModelProperties,
        Func<IObservedChange<object, object>[]> getCurrentViewProperties, BindingDirection direction)
    {
        var viewProperty = getCurrentViewProperties().LastOrDefault();
        if (viewProperty?.Sender is not ItemsControl itemsControl
            || viewProperty.GetPropertyName() != nameof(ItemsControl.ItemsSource)
            || itemsControl.ItemTemplate is not null
            || itemsControl.ItemTemplateSelector is not null
            || !string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
        {
            return true;
        }

        var items = getCurrentViewModelProperties().LastOrDefault()?.Value?.GetType();
        var itemType = items?.GetInterfaces().Append(items)
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            ?.GetGenericArguments()[0];
        if (itemType is not null && typeof(INotifyPropertyChanged).IsAssignableFrom(itemType))
        {
            itemsControl.ItemTemplate = ViewModelTemplate.Value;
        }

        return true;
    }
}
