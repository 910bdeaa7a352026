/*
 * A role with a Name, plus Id and Created from BaseDto.
 */
using JalmeTra.Updater.Dto.Abstractions;

namespace JalmeTra.Updater.Dto.Roles
{
    public class RoleDto : BaseDto
    {
        public string Name { get; set; }
    }
}
