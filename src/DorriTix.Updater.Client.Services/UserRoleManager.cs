/*
 * Fetches the user's roles from the API and answers tester and admin checks; both checks return
 * false until a non-empty role list is stored.
 */
using JalmeTra.Updater.Sdk.Enums;
using DorriTix.Updater.Client.Services.Abstractions;

namespace DorriTix.Updater.Client.Services;

public class UserRoleManager : IUserRoleManager
{
    private IApiManager _apiManager;
    private static string? _email;
    private Lazy<List<Role>>? _userRoles;

    public UserRoleManager(IApiManager apiManager)
    {
        _apiManager = apiManager;
    }

    public static void SetUserEmail(string email)
    {
        _email = email;
    }

    public async Task InitializeUserQualification()
    {
        // IsValueCreated becomes true only once a role check reads Value, so calling again before
        // any check fetches again.
        if (_userRoles != null && _userRoles.IsValueCreated)
        {
            return;
        }

        // The static email is shared by all instances; when blank, the Windows user name is sent
        // instead.
        string? email = _email;
        if (string.IsNullOrWhiteSpace(email))
        {
            email = Environment.UserName;
        }

        List<Role> roles = await _apiManager.GetUserRoles(email);

        if (!roles.Any())
        {
            return;
        }

        _userRoles = new Lazy<List<Role>>(() => roles);
    }

    public bool IsCurrentUserTester()
    {
        return _userRoles != null &&
               _userRoles.Value.Any(r => r == Role.Tester);
    }

    public bool IsCurrentUserAdmin()
    {
        return _userRoles != null &&
               _userRoles.Value.Any(r => r == Role.Admin);
    }
}
