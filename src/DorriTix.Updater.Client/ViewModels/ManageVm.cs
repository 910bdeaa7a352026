/*
 * Lets the user grant or revoke a role for several users at once. The view binds a
 * semicolon-separated email text, a selected role, and a fixed read-only list of two roles: tester
 * and admin. AddRole and RemoveRole each split the text into trimmed emails and send them with the
 * selected role to IApiManager. On success they show a success notification; on failure their
 * ThrownExceptions handler shows an error notification and logs the exception.
 */
using DynamicData;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace DorriTix.Updater.Client.ViewModels;

public class ManageVm : ReactiveObject
{
    /// <summary>
    /// Splits RoleEmails into separate addresses; "a@x; b@y" becomes "a@x" and " b@y", which the
    /// later Trim turns into "b@y".
    /// </summary>
    private const char EntitiesSeparator = ';';

    private readonly SourceList<string> _roles;
    private readonly ReadOnlyObservableCollection<string> _rolesCollection;

    [Reactive]
    public string RoleEmails { get; set; }

    public ReadOnlyObservableCollection<string> Roles => _rolesCollection;

    [Reactive]
    public string SelectedRole { get; set; }

    public ReactiveCommand<Unit, Unit> AddRole { get; }
    public ReactiveCommand<Unit, Unit> RemoveRole { get; }
    /// <summary>
    /// Nothing signs out yet: the services keep the token, and no view offers this command.
    /// </summary>
    public ReactiveCommand<Unit, Unit> LogoutCommand { get; } = ReactiveCommand.Create(() => { });

    public ManageVm(IApplicationNotification applicationNotification, ILogger logger, IApiManager apiManager)
    {
        _roles = new SourceList<string>();
        RoleEmails = string.Empty;
        // Starts on the tester role, which is also the first entry added to the roles list at the
        // end of the constructor, so the initial selection matches an item.
        SelectedRole = Constants.TesterRole;

        AddRole = ReactiveCommand.CreateFromTask(async () =>
        {
            // Empty pieces are kept: an empty RoleEmails gives one empty string, and a trailing
            // ";" adds an empty last entry, both passed to the API as they are.
            List<string> emails = RoleEmails.Split(EntitiesSeparator).Select(e => e.Trim()).ToList();
            await apiManager.AddRolesToUsers(emails, SelectedRole);
            applicationNotification.ShowSuccess("Роль успешно добавлена!");
        });

        // Exceptions from the task surface here rather than reaching the caller; ReactiveUI would
        // send them to its default exception handler if nothing subscribed.
        AddRole.ThrownExceptions.Subscribe(exception =>
        {
            applicationNotification.ShowError("Не удалось добавить роль пользователям!");
            logger.Error(exception, "Не удалось добавить роль пользователям!");
        });

        RemoveRole = ReactiveCommand.CreateFromTask(async () =>
        {
            List<string> emails = RoleEmails.Split(EntitiesSeparator).Select(e => e.Trim()).ToList();
            await apiManager.RemoveRoleFromUsers(emails, SelectedRole);
            applicationNotification.ShowSuccess("Роль успешно удалена!");
        });

        RemoveRole.ThrownExceptions.Subscribe(exception =>
        {
            applicationNotification.ShowError("Не удалось удалить роль у пользователей!");
            logger.Error(exception, "Не удалось удалить роль у пользователей!");
        });

        // Binding happens before AddRange so the readonly field is assigned in the constructor and
        // the view collection receives the two initial roles.
        _roles.Connect()
            .Bind(out _rolesCollection)
            .Subscribe();

        _roles.AddRange([Constants.TesterRole, Constants.AdminRole]);
    }
}
