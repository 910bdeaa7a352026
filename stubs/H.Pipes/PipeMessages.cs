// Stand-in for the H.Pipes package (not served here): only what this program calls.
using System.Text.Json;

namespace H.Pipes;

/// <summary>
/// One message a line: each value is written as a JSON text on a line of its own.
/// </summary>
internal static class PipeMessages
{
    public static async Task WriteAsync<T>(Stream stream, T value, CancellationToken cancellationToken)
    {
        var writer = new StreamWriter(stream, leaveOpen: true);
        await writer.WriteLineAsync(JsonSerializer.Serialize(value).AsMemory(), cancellationToken);
        await writer.FlushAsync(cancellationToken);
    }

    public static async IAsyncEnumerable<T> ReadAllAsync<T>(Stream stream,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);
        while (await reader.ReadLineAsync(cancellationToken) is { } line)
        {
            yield return JsonSerializer.Deserialize<T>(line)!;
        }
    }
}
