/*
 * Carries a Name, an Email and a RoleDto collection, without BaseDto fields.
 */
using JalmeTra.Updater.Dto.Roles;
using System.Collections.Generic;

namespace JalmeTra.Updater.Dto.Users
{
    public class CreateUpdateUserDto
    {
        public string Name { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// There is no initializer, so this stays null unless set.
        /// </summary>
        public ICollection<RoleDto> Roles { get; set; }
    }
}
