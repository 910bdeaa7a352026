/*
 * Splits on the two-character text backslash-n, not on real line breaks.
 */
using System.Collections.Generic;

namespace DorriTix.Updater.Client.Extensions;

public static class StringExtension
{
    public static IEnumerable<string> SplitString(this string data) => data.Split("\\n");
}
