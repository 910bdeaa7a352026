/*
 * Wraps the tools API client so callers can read roles, products, add-ins and their versions, and
 * grant or revoke a role for a set of users by email. Each method resolves a ToolsApi from the
 * service provider at call time through GetServiceOrThrow instead of holding one. Role changes
 * take a role name, look up its id through GetRoleId, then send one request carrying all the
 * emails.
 */
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Sdk;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Extensions;
using Dto = JalmeTra.Updater.Dto;
using SdkEnums = JalmeTra.Updater.Sdk.Enums;

namespace DorriTix.Updater.Client.Services;

public class ApiManager : IApiManager
{
    private IServiceProvider _serviceProvider;

    public ApiManager(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task<List<SdkEnums.Role>> GetUserRoles(string searchPattern)
    {
        return await _serviceProvider.GetServiceOrThrow<ToolsApi>().Users
            .GetUserRoles(new SearchDataQueryDto {Search = searchPattern });
    }

    public async Task AddRolesToUsers(ICollection<string> emails, string role)
    {
        // The lookup runs first, so if it throws because no role matched, no update request is
        // sent.
        var roleId = await GetRoleId(role);

        await _serviceProvider.GetServiceOrThrow<ToolsApi>().Users.AddRoleToUsers(new Dto.Users.UpdateRoleForUsersDto
        {
            Emails = emails,
            RoleId = roleId
        });
    }
    public async Task RemoveRoleFromUsers(ICollection<string> emails, string role)
    {
        var roleId = await GetRoleId(role);

        await _serviceProvider.GetServiceOrThrow<ToolsApi>().Users.RemoveRoleFromUsers(new Dto.Users.UpdateRoleForUsersDto
        {
            Emails = emails,
            RoleId = roleId
        });
    }

    public async Task<IReadOnlyCollection<Dto.Products.ProductDto>> GetProducts()
    {
        return await _serviceProvider.GetServiceOrThrow<ToolsApi>().Products
            .GetAll();
    }
    public async Task<IReadOnlyCollection<Dto.Addins.AddinDto>> GetAddins()
    {
        return await _serviceProvider.GetServiceOrThrow<ToolsApi>().Addins
            .GetAll();
    }

    public async Task<IReadOnlyCollection<Dto.Versions.VersionDto>> GetVersions(long addinId)
    {
        // The 0 and 200 after the id are fixed here, so callers cannot pass other values.
        return await _serviceProvider.GetServiceOrThrow<ToolsApi>().Addins
            .GetVersions(addinId, 0, 200);
    }

    private async Task<long> GetRoleId(string role)
    {
        var roles = await _serviceProvider.GetServiceOrThrow<ToolsApi>().Roles
                    .Get(new SearchDataQueryDto { Search = role });

        // An empty search result raises a plain Exception with a Russian message. When several
        // roles match the search, the first one returned is used, whether or not its name matches
        // exactly.
        if (!roles.Any())
        {
            throw new Exception("Роль не найдена");
        }

        return roles.First().Id;
    }
}
