// Stand-in for the maker's BimLab.Api.Sdk library (not to be had): only what this program calls.
using System.Net.Http;
using System.Reflection;
using System.Text;
using BimLab.Api.Sdk.Exceptions;
using Newtonsoft.Json;

namespace BimLab.Api.Sdk.Utils;

/// <summary>
/// JSON over HttpClient; every answer that is not a success becomes a ClientException.
/// </summary>
public static class HttpClientUtils
{
    public static async Task<T> GetDataAsync<T>(this HttpClient client, string url)
    {
        using var response = await client.GetAsync(url);
        return await ReadDataAsync<T>(response);
    }

    public static async Task<T> PostDataAsync<T>(this HttpClient client, string url, HttpContent content)
    {
        using var response = await client.PostAsync(url, content);
        return await ReadDataAsync<T>(response);
    }

    public static async Task PostDataAsync(this HttpClient client, string url, HttpContent? content = null)
    {
        using var response = await client.PostAsync(url, content);
        await response.HandleErrorAsync();
    }

    public static async Task PatchDataAsync(this HttpClient client, string url, HttpContent content)
    {
        using var response = await client.PatchAsync(url, content);
        await response.HandleErrorAsync();
    }

    public static async Task DeleteDataAsync(this HttpClient client, string url)
    {
        using var response = await client.DeleteAsync(url);
        await response.HandleErrorAsync();
    }

    public static StringContent ToJsonContent(this object? data)
    {
        return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
    }

    /// <summary>
    /// "?name=value&amp;..." from the public properties of an object; null gives "".
    /// </summary>
    public static string ToQueryString(this object? query)
    {
        if (query is null)
        {
            return string.Empty;
        }

        var pairs = query.GetType()
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(Convert.ToString(p.GetValue(query)) ?? string.Empty));
        return "?" + string.Join("&", pairs);
    }

    public static async Task HandleErrorAsync(this HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        var body = await response.Content.ReadAsStringAsync();
        throw new ClientException($"Запрос завершился с кодом {(int)response.StatusCode}.", null,
            response.StatusCode, body, response.ReasonPhrase);
    }

    private static async Task<T> ReadDataAsync<T>(HttpResponseMessage response)
    {
        await response.HandleErrorAsync();
        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync())!;
    }
}
