/*
 * Initializes the current user's qualification asynchronously and answers tester and admin checks.
 */
using System.Threading.Tasks;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IUserRoleManager
{
    Task InitializeUserQualification();
    bool IsCurrentUserTester();
    bool IsCurrentUserAdmin();
}
