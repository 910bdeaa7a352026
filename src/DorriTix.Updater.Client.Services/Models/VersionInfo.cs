/*
 * An immutable record describing one release, ordered by its System.Version. Its hash uses only
 * VersionId.
 */
using JalmeTra.Updater.Dto.Versions;

namespace DorriTix.Updater.Client.Services.Models;

public record VersionInfo : IComparable
{
    public Version Version { get; init; }

    public long VersionId { get; init; }

    public VersionType VersionType { get; init; }

    public string ReleaseNotes { get; init; }

    /// <summary>
    /// Lets a VersionInfo be used directly where a string is expected, yielding the dotted version
    /// text.
    /// </summary>
    public static implicit operator string(VersionInfo version)
    {
        return version.ToString();
    }

    public override string ToString()
    {
        return Version.ToString();
    }

    public int CompareTo(object obj)
    {
        if (obj is VersionInfo version && version.Version != null)
        {
            if (Version.Major == version.Version.Major)
            {
                if (Version.Minor == version.Version.Minor)
                {
                    if (Version.Build == version.Version.Build)
                    {
                        if (Version.Revision == version.Version.Revision)
                        {
                            return 0;
                        }

                        if (Version.Revision != -1)
                        {
                            if (version.Version.Revision != -1)
                            {
                                if (Version.Revision > version.Version.Revision)
                                {
                                    return 1;
                                }

                                return -1;
                            }

                            return -1;
                        }

                        return 1;
                    }

                    if (Version.Build > version.Version.Build)
                    {
                        return 1;
                    }

                    return -1;
                }

                if (Version.Minor > version.Version.Minor)
                {
                    return 1;
                }

                return -1;
            }

            if (Version.Major > version.Version.Major)
            {
                return 1;
            }

            return -1;
        }

        return 1;
    }

    /// <summary>
    /// Records compare every property for equality, so equal instances share a VersionId and
    /// therefore a hash code.
    /// </summary>
    public override int GetHashCode()
    {
        return VersionId.GetHashCode();
    }
}
