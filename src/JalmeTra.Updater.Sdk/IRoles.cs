/*
 * Role client contract with just the inherited create, read, update and delete calls.
 */
using JalmeTra.Updater.Dto.Roles;

namespace JalmeTra.Updater.Sdk;

public interface IRoles : ICrudApi<RoleDto, CreateUpdateRoleDto>
{
}
