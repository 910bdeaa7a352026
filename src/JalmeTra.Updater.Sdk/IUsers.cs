/*
 * User client contract: on top of the CRUD calls it reads a user's roles as Role values and grants
 * or revokes roles for one or many users.
 */
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Users;
using JalmeTra.Updater.Sdk.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk;

public interface IUsers : ICrudApi<UserDto, CreateUpdateUserDto>
{
	Task<List<Role>> GetUserRoles(SearchDataQueryDto getQuery);

	Task AddRoleToUser(string email, long roleId);

	Task AddRoleToUsers(UpdateRoleForUsersDto dto);

	Task RemoveRoleFromUsers(UpdateRoleForUsersDto dto);
}
