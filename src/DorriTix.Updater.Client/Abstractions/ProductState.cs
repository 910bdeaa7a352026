/*
 * Product channels, each carrying a localized display label through Description.
 */
using System.ComponentModel;

namespace DorriTix.Updater.Client.Abstractions;

public enum ProductState
{
    [Description("Релиз")]
    Release = 0,
    [Description("Тест")]
    ReleaseCandidate = 1
}
