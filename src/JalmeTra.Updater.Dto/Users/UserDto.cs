using JalmeTra.Updater.Dto.Abstractions;
using JalmeTra.Updater.Dto.Roles;
using System.Collections.Generic;

namespace JalmeTra.Updater.Dto.Users
{
    /// <summary>
    /// A stored user with Id and Created. Roles is a List here but an ICollection in the create and
    /// update shape.
    /// </summary>
    public class UserDto : BaseDto
    {
        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Email пользователя
        /// </summary>
        public string Email { get; set; }
        
        /// <summary>
        /// Роли пользователя
        /// </summary>
        public List<RoleDto> Roles { get; set; }
    }
}
