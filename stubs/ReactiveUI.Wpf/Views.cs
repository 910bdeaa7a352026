// Stand-in for the ReactiveUI.WPF package (not served here): only what the client's views use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]

namespace ReactiveUI;

/// <summary>
/// A window that is the view of one view model, held in the ViewModel dependency property.
/// </summary>
public class ReactiveWindow<TViewModel> : Window, IViewFor<TViewModel>
    where TViewModel : class
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(TViewModel), typeof(ReactiveWindow<TViewModel>));

    public TViewModel? ViewModel
    {
        get => (TViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TViewModel?)value;
    }
}

/// <summary>
/// A user control that is the view of one view model, held in the ViewModel dependency property.
/// </summary>
public class ReactiveUserControl<TViewModel> : UserControl, IViewFor<TViewModel>
    where TViewModel : class
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(TViewModel), typeof(ReactiveUserControl<TViewModel>));

    public TViewModel? ViewModel
    {
        get => (TViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TViewModel?)value;
    }
}

/// <summary>
/// Shows the view of whatever view model it is given: the registered IViewLocator finds the view,
/// which then gets the view model.
/// </summary>
public class ViewModelViewHost : ContentControl, IViewFor
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(object), typeof(ViewModelViewHost),
            new PropertyMetadata(null, (host, e) => ((ViewModelViewHost)host).ShowViewFor(e.NewValue)));

    public object? ViewModel
    {
        get => GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    private void ShowViewFor(object? viewModel)
    {
        var view = viewModel is null ? null : (Splat.Locator.Current.GetService(typeof(IViewLocator)) as IViewLocator)?.ResolveView(viewModel);
        if (view is not null)
        {
            view.ViewModel = viewModel;
        }

        Content = view;
    }
}
