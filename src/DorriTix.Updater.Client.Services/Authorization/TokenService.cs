/*
 * Authorizes the client in two ways. TryAuthorizeFromCache refreshes a token that TokenRefresher
 * already holds. AuthorizeClient takes the code from a redirect string, exchanges it at the
 * configured token path and passes the result to the refresher.
 */
using BimLab.Api.Sdk.Utils;
using Microsoft.Extensions.Options;
using DorriTix.Updater.Client.Services.Models.Options;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace DorriTix.Updater.Client.Services.Authorization;

public class TokenService
{
    private readonly AuthorizationOption _authorization;
    private readonly TokenRefresher _refresher;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Created on the first AuthorizeClient call and replaced on each later call.
    /// </summary>
    private HttpClient? _httpClient;

    public TokenService(
        TokenRefresher refresher, 
        IOptions<AuthorizationOption> authorizationOption,
        IHttpClientFactory httpClientFactory)
    {
        _refresher = refresher;
        _httpClientFactory = httpClientFactory;
        _authorization = authorizationOption.Value;
    }

    public async Task<bool> TryAuthorizeFromCache()
    {
        var token = _refresher.GetToken();

        if (string.IsNullOrEmpty(token))
        {
            return false;
        }

        return await _refresher.Refresh();
    }

    public async Task AuthorizeClient(string input)
    {
        var code = GetAuthCode(input);
        var path = _authorization.TokenPath + "?code=" + code;
        _httpClient = _httpClientFactory.CreateClient("TokenService");
        var token = await _httpClient.GetDataAsync<TokenData>(path);

        _refresher.Use(token);
    }

    private static string GetAuthCode(string text)
    {
        const string pattern = @"code=(?<code>.+?)(&|$)";
        var regex = new Regex(pattern);
        return regex.Match(text).Groups["code"].Value;
    }
}
