/*
 * Updater settings: required DueTime and Period integers and a URL, none with defaults.
 */
namespace DorriTix.Updater.Client.Services.Models.Options;

public class UpdaterOption
{
    public const string Updater = nameof(Updater);

    public required int DueTime { get; set; }
    public required int Period { get; set; }
    public required string Url { get; set; }
}
