// Stand-in for the update server (not to be had): its in-memory store.
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Products;
using JalmeTra.Updater.Dto.Roles;
using JalmeTra.Updater.Dto.Users;
using JalmeTra.Updater.Dto.Versions;

namespace UpdaterServer;

public record StoredFile(string FileName, byte[] Bytes);

public class StoredVersion
{
    public required long AddinId { get; init; }
    public required VersionDto Dto { get; init; }
    public required StoredFile Package { get; init; }
}

/// <summary>
/// Every record of the server; one lock guards all of them.
/// </summary>
public class Store
{
    private long _lastId;

    public object Lock { get; } = new();
    public List<ProductDto> Products { get; } = [];
    public List<RoleDto> Roles { get; } = [];
    public List<UserDto> Users { get; } = [];
    public List<AddinDto> Addins { get; } = [];
    public Dictionary<long, StoredFile> Icons { get; } = [];
    public List<StoredVersion> Versions { get; } = [];
    /// <summary>Access and refresh tokens that this server issued, each with its user's email.</summary>
    public Dictionary<string, string> AccessTokens { get; } = [];
    public Dictionary<string, string> RefreshTokens { get; } = [];
    public Dictionary<string, string> Codes { get; } = [];

    public long NextId() => Interlocked.Increment(ref _lastId);

    public UserDto UserByEmail(string email)
    {
        var user = Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        if (user is null)
        {
            user = new UserDto { Id = NextId(), Created = DateTime.UtcNow, Name = email, Email = email, Roles = [] };
            Users.Add(user);
        }

        return user;
    }
}
