// Stand-in for the FastEnum package (not served here): only what this program calls.
namespace FastEnumUtility;

/// <summary>
/// A text label that stands beside an enum member, apart from its name.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class LabelAttribute(string value) : Attribute
{
    public string Value { get; } = value;
}
