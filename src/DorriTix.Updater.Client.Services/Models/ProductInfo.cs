namespace DorriTix.Updater.Client.Services.Models;

/// <summary>
/// The product of a tool, with its links; they stay null when the server lists no such product.
/// </summary>
public record ProductInfo(string Name, string? WebSite, string? Telegram);
