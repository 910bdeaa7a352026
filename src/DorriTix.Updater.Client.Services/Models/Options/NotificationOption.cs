/*
 * Expiration time for each notification kind. Each keeps its default of 5000 unless configuration
 * sets it.
 */
namespace DorriTix.Updater.Client.Services.Models.Options;

public class NotificationOption
{
    public const string Notification = nameof(Notification);

    public int InfoExpirationTime { get; set; } = 5000;
    public int SuccessExpirationTime { get; set; } = 5000;
    public int WarningExpirationTime { get; set; } = 5000;
    public int ErrorExpirationTime { get; set; } = 5000;
}
