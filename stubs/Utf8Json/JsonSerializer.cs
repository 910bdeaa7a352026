// Stand-in for the Utf8Json package (not served here): only what this program calls, handed on to
// Newtonsoft.Json.
using Newtonsoft.Json;

namespace Utf8Json;

public static class JsonSerializer
{
    /// <summary>
    /// For dynamic, an object tree whose objects take obj[key] = value.
    /// </summary>
    public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json)!;

    public static string ToJsonString<T>(T value) => JsonConvert.SerializeObject(value, Formatting.Indented);
}
