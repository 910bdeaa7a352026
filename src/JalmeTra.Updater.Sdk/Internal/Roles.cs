/*
 * Role client: everything comes from CrudApi, at the endpoint "v1/Roles".
 */
using JalmeTra.Updater.Dto.Roles;
using System.Net.Http;

namespace JalmeTra.Updater.Sdk.Internal;

internal class Roles(
	HttpClient client)
	: CrudApi<RoleDto, CreateUpdateRoleDto>(client), IRoles;
