/*
 * Roles a user can hold; Users.GetUserRoles falls back to Undefined for unknown names.
 */
using System.ComponentModel;

namespace JalmeTra.Updater.Sdk.Enums;
public enum Role
{
	[Description("User")]
	User,
	[Description("Tester")]
	Tester,
	[Description("Admin")]
	Admin,
	[Description("Undefined")]
	Undefined
}
