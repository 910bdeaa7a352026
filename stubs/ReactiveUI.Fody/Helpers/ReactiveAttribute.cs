// Stand-in for the ReactiveUI.Fody package (not served here): only what this program calls.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks an auto-property of a ReactiveObject whose setter the ReactiveUI weaver turns into
    /// RaiseAndSetIfChanged on its backing field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
