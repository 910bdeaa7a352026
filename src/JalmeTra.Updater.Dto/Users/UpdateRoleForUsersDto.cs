/*
 * Pairs a collection of email strings with a single role Id.
 */
using System.Collections.Generic;

namespace JalmeTra.Updater.Dto.Users
{
    public class UpdateRoleForUsersDto
    {
        /// <summary>
        /// Starts as an empty List, so it is not null unless reassigned.
        /// </summary>
        public ICollection<string> Emails { get; set; } = new List<string>();
        public long RoleId { get; set; }
    }
}
