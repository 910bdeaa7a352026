// Stand-in for the maker's BimLab.Api.Sdk library (not to be had): only what this program calls.
using System.Net;

namespace BimLab.Api.Sdk.Exceptions;

/// <summary>
/// A failed request: the status code and the body that the server answered with.
/// </summary>
public class ClientException : Exception
{
    public ClientException(string message, Exception? innerException, HttpStatusCode statusCode,
        string? response, string? reasonPhrase)
        : base(message, innerException)
    {
        StatusCode = statusCode;
        Response = response;
        ReasonPhrase = reasonPhrase;
    }

    public HttpStatusCode StatusCode { get; }

    public string? Response { get; }

    public string? ReasonPhrase { get; }
}
