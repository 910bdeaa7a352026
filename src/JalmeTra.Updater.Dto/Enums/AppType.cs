/*
 * Lists application types, each carrying a FastEnum Label attribute string.
 */
using FastEnumUtility;

namespace JalmeTra.Updater.Dto.Enums
{
    public enum AppType
    {
        [Label("Revit")]
        Revit,

        [Label("acad")]
        Autocad,

        [Label("Roamer")]
        Navisworks
    }
}
