/*
 * Version kinds numbered by default: Release 0, Hotfix 1, ReleaseCandidate 2.
 */
namespace JalmeTra.Updater.Dto.Versions
{
    public enum VersionType
    {
        /// <summary>
        /// Being 0, this is the value an unset Type property holds.
        /// </summary>
        Release,
        Hotfix,
        ReleaseCandidate
    }
}
