/*
 * The constant gives the section name "Authorization". TokenService appends "?code=" to TokenPath.
 */
namespace DorriTix.Updater.Client.Services.Models.Options;

public class AuthorizationOption
{
    public const string Authorization = nameof(Authorization);

    public required string LoginPath { get; set; }
    public required string TokenPath { get; set; }
    public required string RefreshPath { get; set; }
}
