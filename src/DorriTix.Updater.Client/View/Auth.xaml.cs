using System.Reactive.Disposables;
using ReactiveUI;

namespace DorriTix.Updater.Client.View;

/// <summary>
/// The sign-in view: its button opens the login page in the browser.
/// </summary>
public partial class Auth
{
    public Auth()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
            this.BindCommand(ViewModel, vm => vm.AuthorizeCommand, view => view.AuthorizeButton).DisposeWith(disposables));
    }
}
