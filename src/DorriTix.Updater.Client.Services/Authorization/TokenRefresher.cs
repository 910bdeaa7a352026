/*
 * Keeps an access token current: token data supplied through Use, or by a successful Refresh, is
 * written to a Base64-encoded JSON cache file, and a one-shot timer is armed to call Refresh at
 * 90% of the token's lifetime. The constructor only reloads cached data, so the timer runs only
 * once Use has been called. Each successful refresh goes back through Use, which rewrites the
 * cache and re-arms the timer. A failed refresh re-arms the timer with the unchanged interval.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Timers;
using BimLab.Api.Sdk.Utils;
using Microsoft.Extensions.Options;
using DorriTix.Updater.Client.Services.Models;
using DorriTix.Updater.Client.Services.Models.Options;
using Timer = System.Timers.Timer;

namespace DorriTix.Updater.Client.Services.Authorization;

public class TokenRefresher : IDisposable
{
    /// <summary>
    /// With ExpiresIn of 3600, the interval becomes 3600 * 900 = 3,240,000 ms, which is 54 minutes.
    /// </summary>
    private const int RefreshFactor = 900; // LifeTime * 1000 * 0.9

    private readonly AuthorizationOption _authorization;

    private readonly IHttpClientFactory _httpClientFactory;

    private readonly Timer _timer;

    private readonly string _tokenCacheDirectory;
    private readonly string _cacheFilePath;

    private HttpClient _httpClient;

    private bool _disposedValue;

    public TokenRefresher(IOptions<AuthorizationOption> authorization, IHttpClientFactory httpClientFactory)
    {
        // Spaces in the product name become underscores, giving a single folder under the user's
        // local application data.
        _tokenCacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Constants.ProductName.Replace(" ", "_"));
        _cacheFilePath = Path.Combine(_tokenCacheDirectory, "cache");
        
        _authorization = authorization.Value;
        _httpClientFactory = httpClientFactory;

        // AutoReset is false, so the timer fires once per Start and must be re-armed after each
        // refresh attempt.
        _timer = new Timer { AutoReset = false };
        _timer.Elapsed += OnElapsed;
        
        // A missing, non-Base64 or malformed cache file leaves TokenData null, and GetToken then
        // returns an empty string.
        if (TryReadTokenDataFromCache(out var tokenData))
        {
            TokenData = tokenData;
        }
    }

    /// <summary>The finalizer.</summary>
    ~TokenRefresher()
    {
        Dispose(false);
    }

    private TokenData TokenData { get; set; }

    /// <summary>Освобождение неуправляемого ресурса.</summary>
    public void Dispose()
    {
        // Не меняйте этот код. Поместите код очистки в метод "Dispose(bool disposing)".
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The cache is written and the timer re-armed before the email is read, so an exception from
    /// parsing the access token still leaves the new data stored and scheduled.
    /// </summary>
    public void Use(TokenData tokenData)
    {
        TokenData = tokenData;
        CacheTokenData();
        StartCheckProcess();
        UserRoleManager.SetUserEmail(GetUserEmailFromToken(tokenData.AccessToken));
    }

    public string GetToken()
    {
        return TokenData?.AccessToken ?? string.Empty;
    }

    /// <summary>
    /// Any exception from creating the client, fetching or applying the new data is swallowed and
    /// reported as false. The previous TokenData and cache file are kept.
    /// </summary>
    internal async Task<bool> Refresh()
    {
        var requestUri = $"{_authorization.RefreshPath}?refreshToken={TokenData.RefreshToken}";
        try
        {
            _httpClient = _httpClientFactory.CreateClient("TokenRefresher");
            var tokenData = await _httpClient.GetDataAsync<TokenData>(requestUri);
            Use(tokenData);
        }
        catch (Exception)
        {
             return false;
        }

        return true;
    }

    private void CacheTokenData()
    {
        CheckTokenDirectory();
        StoreTokenCache();
    }

    private void StoreTokenCache()
    {
        var stringJson = JsonSerializer.Serialize(TokenData);
        // The cache holds the JSON as Base64 text. TryReadTokenDataFromCache reverses the same two
        // steps.
        var cache = Convert.ToBase64String(Encoding.UTF8.GetBytes(stringJson));
        File.WriteAllText(_cacheFilePath, cache);
    }

    private bool TryReadTokenDataFromCache(out TokenData tokenData)
    {
        tokenData = null;
        try
        {
            var base64EncodedBytes = Convert.FromBase64String(File.ReadAllText(_cacheFilePath));
            var stringJson = Encoding.UTF8.GetString(base64EncodedBytes);
            tokenData = JsonSerializer.Deserialize<TokenData>(stringJson);
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    private void CheckTokenDirectory()
    {
        if (!Directory.Exists(_tokenCacheDirectory))
        {
            Directory.CreateDirectory(_tokenCacheDirectory);
        }
    }

    private async void OnElapsed(object sender, ElapsedEventArgs e)
    {
        // A failed refresh keeps the token data, so the timer is started again for the next try.
        if (!await Refresh())
            _timer.Start();
    }

    private void StartCheckProcess()
    {
        _timer.Stop();
        // Stopping first discards any pending tick, so only the interval for the newest token is
        // in effect.
        _timer.Interval = TokenData.ExpiresIn * RefreshFactor;
        _timer.Start();
    }

    private void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            // The timer is only disposed on an explicit Dispose. The finalizer path leaves managed
            // objects alone.
            if (disposing)
            {
                _timer?.Dispose();
            }

            _disposedValue = true;
        }
    }
    
    /// <summary>
    /// The token is only parsed to read its claims. The result is null when there is no claim of
    /// type "email".
    /// </summary>
    private string GetUserEmailFromToken(string accessToken)
    {
        var handler = new JwtSecurityTokenHandler();

        JwtSecurityToken securityToken = handler.ReadJwtToken(accessToken);

        var emailClaim = securityToken.Claims.FirstOrDefault(x => x.Type == "email");

        return emailClaim?.Value;
    }
}
