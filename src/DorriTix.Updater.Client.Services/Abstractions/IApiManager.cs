/*
 * Declares the asynchronous server calls the client makes: finding roles by a search pattern,
 * granting or revoking one role for a set of e-mail addresses, and listing products, addins and
 * the versions of one addin.
 */
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Products;
using JalmeTra.Updater.Dto.Versions;
using JalmeTra.Updater.Sdk.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IApiManager
{
    Task<List<Role>> GetUserRoles(string searchPattern);
    Task AddRolesToUsers(ICollection<string> emails, string role);
    Task RemoveRoleFromUsers(ICollection<string> emails, string role);
    Task<IReadOnlyCollection<ProductDto>> GetProducts();
    Task<IReadOnlyCollection<AddinDto>> GetAddins();
    Task<IReadOnlyCollection<VersionDto>> GetVersions(long addinId);
}
