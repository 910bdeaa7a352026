/*
 * Optional server URL under the WebAppServer section name; null when unset.
 */
namespace DorriTix.Updater.Client.Services.Models.Options;

public class WebAppServerOption
{
    public const string WebAppServer = nameof(WebAppServer);

    public string? ServerUrl { get; set; }
}
