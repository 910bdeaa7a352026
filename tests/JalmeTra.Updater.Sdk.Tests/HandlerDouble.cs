/*
 * Lets SDK tests run ToolsApi without a server: Api puts a HandlerDouble under an HttpClient based
 * at localhost, the given function answers every request, and the last request and its body stay
 * readable for assertions.
 */
using System.Net;

namespace JalmeTra.Updater.Sdk.Tests;

/// <summary>
/// Answers every request with the given function and keeps the last request with its body.
/// </summary>
internal class HandlerDouble(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
{
    public HttpRequestMessage? LastRequest { get; private set; }
    public string? LastBody { get; private set; }

    public static ToolsApi Api(Func<HttpRequestMessage, HttpResponseMessage> answer, out HandlerDouble handler)
    {
        handler = new HandlerDouble(answer);
        return new ToolsApi(new HttpClient(handler) { BaseAddress = new Uri("http://localhost/") });
    }

    public static HttpResponseMessage Json(string json, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(json) };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        LastRequest = request;
        // The body is read as text here, so multipart fields and JSON can be searched with string
        // checks; it is null when the request has no content.
        LastBody = request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        return answer(request);
    }
}
