/*
 * Input shape holding only a role Name, without Id or Created.
 */
namespace JalmeTra.Updater.Dto.Roles
{
    public class CreateUpdateRoleDto
    {
        public string Name { get; set; }
    }
}
