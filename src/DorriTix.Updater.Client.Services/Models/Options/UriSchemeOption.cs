/*
 * Name and description of a custom URI scheme, both required.
 */
namespace DorriTix.Updater.Client.Services.Models.Options;

public class UriSchemeOption
{
    public const string UriScheme = nameof(UriScheme);

    public required string Name { get; set; }
    public required string Description { get; set; }
}
