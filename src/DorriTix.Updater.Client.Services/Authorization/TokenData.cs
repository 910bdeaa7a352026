/*
 * Holds the token endpoint's JSON response, mapped by Newtonsoft.Json property names. String
 * fields stay null when the response omits them.
 */
using Newtonsoft.Json;

namespace DorriTix.Updater.Client.Services.Authorization;

public class TokenData
{
    [JsonProperty("id_token")]
    public string? IdToken { get; set; }

    [JsonProperty("access_token")]
    public string? AccessToken { get; set; }

    [JsonProperty("refresh_token")]
    public string? RefreshToken { get; set; }

    /// <summary>
    /// Stays 0 when the response has no expires_in.
    /// </summary>
    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    /// <summary>
    /// Has no JsonProperty, so Newtonsoft binds it by name with case-insensitive matching, for
    /// example from "scope".
    /// </summary>
    public string? Scope { get; set; }

    [JsonProperty("token_type")]
    public string? TokenType { get; set; }
}
