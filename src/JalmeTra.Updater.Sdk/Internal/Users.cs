/*
 * User client built on CrudApi at "v1/Users", adding role calls: a single grant sends email and
 * role id in the query string with no body, while bulk grants and revokes post a JSON body to
 * "/roles/add" or "/roles/remove".
 */
using BimLab.Api.Sdk.Utils;
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Users;
using JalmeTra.Updater.Sdk.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk.Internal;

internal class Users(
	HttpClient client)
	: CrudApi<UserDto, CreateUpdateUserDto>(client), IUsers
{
	public async Task<List<Role>> GetUserRoles(SearchDataQueryDto getQuery)
	{
		// Only the first search match is read; no match or a user without roles gives an empty
		// list.
		var user = (await Get(getQuery))?.FirstOrDefault();
		if (user != null && user.Roles.Any())
		{
			var result = new List<Role>();
			user.Roles.ForEach(r =>
			{
				// Names match case-insensitively, so "admin" gives Admin, and a name with no enum
				// member, such as "Manager", gives Undefined.
				result.Add(Enum.TryParse<Role>(r.Name, true, out var parsedRole) ? parsedRole : Role.Undefined);
			});

			return result;
		}

		return [];
	}

	public Task AddRoleToUser(string email, long roleId)
	{
		var queryParams = new
		{
			email,
			roleId,
		};
		var url = HttpClientUtils.ToQueryString(queryParams);
		return HttpClientUtils.PostDataAsync(Client, BaseEndpoint + "/role" + url);
	}

	public Task AddRoleToUsers(UpdateRoleForUsersDto dto)
	{
		return HttpClientUtils.PostDataAsync(Client, BaseEndpoint + "/roles/add", HttpClientUtils.ToJsonContent(dto));
	}

	public Task RemoveRoleFromUsers(UpdateRoleForUsersDto dto)
	{
		return HttpClientUtils.PostDataAsync(Client, BaseEndpoint + "/roles/remove", HttpClientUtils.ToJsonContent(dto));
	}
}
