/*
 * Runs ToolsApi over real HTTP against the fixture's server, signed in through the login code, for
 * products, roles, users, add-ins and versions. Each fact adds, changes, reads and deletes through
 * the SDK and checks the server's answers, and error statuses come back as ClientException with a
 * StatusCode. The class shares one server, so data made by one fact remains for the others.
 */
using System.Net;
using BimLab.Api.Sdk.Exceptions;
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Enums;
using JalmeTra.Updater.Dto.Products;
using JalmeTra.Updater.Dto.Roles;
using JalmeTra.Updater.Dto.Users;
using JalmeTra.Updater.Dto.Versions;
using JalmeTra.Updater.Sdk.Enums;
using JalmeTra.Updater.Tests.Shared;

namespace JalmeTra.Updater.Sdk.Tests;

/// <summary>
/// Jobs 11 to 13 through ToolsApi against the stand-in server.
/// </summary>
public class SdkJobTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    [Fact]
    public async Task ProductsRolesAndUsers_Crud_AndRolesForUsers()
    {
        var api = await server.SignedInApi("admin@example.org");
        // The returned API is discarded; the sign-in runs for its effect on the server, where
        // later role calls and Users.Get find this user.
        await server.SignedInApi("user@example.org");

        var id = (await api.Products.Add(new CreateUpdateProductDto { Name = "Bars", WebSite = "w", Telegram = "t" })).Id;
        // The update sends no Telegram, only the changed WebSite.
        await api.Products.Update(id, new CreateUpdateProductDto { Name = "Bars", WebSite = "site" });
        Assert.Equal("site", (await api.Products.Get(id)).WebSite);
        // The search "bar" finds "Bars", so it matches part of a name without regard to case.
        Assert.Single(await api.Products.Get(new SearchDataQueryDto { Search = "bar" }));
        Assert.Contains(await api.Products.GetAll(), p => p.Id == id);
        await api.Products.Delete(id);
        Assert.DoesNotContain(await api.Products.GetAll(), p => p.Id == id);

        var tester = (await api.Roles.Add(new CreateUpdateRoleDto { Name = "Tester" })).Id;
        var admin = (await api.Roles.Add(new CreateUpdateRoleDto { Name = "Admin" })).Id;
        await api.Users.AddRoleToUser("user@example.org", admin);
        await api.Users.AddRoleToUsers(new UpdateRoleForUsersDto { Emails = ["user@example.org", "admin@example.org"], RoleId = tester });
        // Admin came from the single-user call and Tester from the many-users call, so both paths
        // are covered.
        Assert.Equal([Role.Admin, Role.Tester], await api.Users.GetUserRoles(new SearchDataQueryDto { Search = "user@example.org" }));

        await api.Users.RemoveRoleFromUsers(new UpdateRoleForUsersDto { Emails = ["user@example.org"], RoleId = admin });
        // After removing Admin only Tester is left; the search "user@" matches part of the email.
        Assert.Equal([Role.Tester], await api.Users.GetUserRoles(new SearchDataQueryDto { Search = "user@" }));
        var user = (await api.Users.Get(new SearchDataQueryDto { Search = "user@" })).Single();
        await api.Users.Update(user.Id, new CreateUpdateUserDto { Name = "Пользователь", Email = user.Email, Roles = [] });
        Assert.Equal("Пользователь", (await api.Users.Get(user.Id)).Name);
        await api.Users.Delete(user.Id);
        // With the user deleted, the search finds nobody and the role list is empty.
        Assert.Empty(await api.Users.GetUserRoles(new SearchDataQueryDto { Search = "user@" }));
    }

    [Fact]
    public async Task Addins_AddChangeWithIcon_UploadVersions_ActualAndPaged_Delete()
    {
        var api = await server.SignedInApi("admin@example.org");
        var icon = ServerFixture.NewFile("icon.png", [1, 2, 3]);

        var id = (await api.Addins.Add(new CreateUpdateAddinDto { Name = "Metal", Title = "t", Description = "d", AppType = AppType.Revit, Product = "Tools" }, icon)).Id;
        // The update leaves out Product, and the read below shows Product then comes back as an
        // empty string.
        await api.Addins.Update(id, new CreateUpdateAddinDto { Name = "Metal", Title = "Арматура", Description = "d", IsExternalTool = true, AppType = AppType.Autocad }, icon);
        var addin = await api.Addins.Get(id);
        Assert.Equal(("Арматура", true, AppType.Autocad, ""), (addin.Title, addin.IsExternalTool, addin.AppType, addin.Product));
        // The icon URL serves back the exact bytes of the uploaded icon.
        Assert.Equal([1, 2, 3], await new HttpClient().GetByteArrayAsync(addin.IconUrl));
        // "арм" finds the title "Арматура", so the search ignores case for Cyrillic text as well.
        Assert.Single(await api.Addins.Get(new SearchDataQueryDto { Search = "арм" }));
        Assert.Contains(await api.Addins.GetAll(), a => a.Id == id);

        foreach (var number in new[] { "1.0.0", "1.1.0", "1.2.0" })
        {
            await api.Addins.UploadVersion(id, new CreateUpdateVersionDto { Number = number, ReleaseNotes = "n", Type = VersionType.ReleaseCandidate }, ServerFixture.NewFile($"Metal_{number}.exe", [9]));
        }

        // The actual version is the last one uploaded, 1.2.0.
        Assert.Equal("1.2.0", (await api.Addins.GetActualVersion(id)).Number);
        // Of three versions, the call with 1 and 5 gives 1.1.0 and 1.0.0: the newest is passed
        // over and the rest come newest first.
        Assert.Equal(["1.1.0", "1.0.0"], (await api.Addins.GetVersions(id, 1, 5)).Select(v => v.Number));
        Assert.Equal(VersionType.ReleaseCandidate, (await api.Addins.GetVersions(id)).First().Type);

        await api.Addins.Delete(id);
        // A deleted add-in is reported as 404 Not Found.
        Assert.Equal(HttpStatusCode.NotFound, (await Assert.ThrowsAsync<ClientException>(() => api.Addins.Get(id))).StatusCode);
    }

    [Fact]
    public async Task Versions_ChangeDownloadWithProgressDelete()
    {
        var api = await server.SignedInApi("admin@example.org");
        var id = (await api.Addins.Add(new CreateUpdateAddinDto { Name = "Grid", Title = "t", Description = "d" }, ServerFixture.NewFile("i.png", [1]))).Id;
        // The byte cast wraps, so the 5000 bytes repeat 0 to 255 and the download can be compared
        // byte for byte.
        var package = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
        await api.Addins.UploadVersion(id, new CreateUpdateVersionDto { Number = "2.0.0", ReleaseNotes = "n", Type = VersionType.Release }, ServerFixture.NewFile("Grid_2.0.0.exe", package));
        var versionId = (await api.Addins.GetActualVersion(id)).Id;

        // Number, notes and type change on the same version id, which the read below confirms.
        await api.Versions.UpdateVersion(versionId, new CreateUpdateVersionDto { Number = "2.0.1", ReleaseNotes = "Исправления", Type = VersionType.Hotfix });
        var changed = await api.Addins.GetActualVersion(id);
        Assert.Equal(("2.0.1", "Исправления", VersionType.Hotfix), (changed.Number, changed.ReleaseNotes, changed.Type));

        // One Versions object is kept so the progress handler is on the object that does the
        // download.
        var versions = api.Versions;
        var progress = new List<double?>();
        versions.ProgressChanged += (_, e) => progress.Add(e.ProgressPercentage);
        var file = await versions.DownloadPackage(versionId);
        // The file keeps its uploaded name Grid_2.0.0.exe although the version number is now
        // 2.0.1.
        Assert.Equal("Grid_2.0.0.exe", file.FileName);
        Assert.Equal(package, file.Bytes);
        Assert.Equal(100, progress[^1]);

        await api.Versions.DeleteVersion(versionId);
        // The add-in's only version is gone, so its version list is empty.
        Assert.Empty(await api.Addins.GetVersions(id));
        Assert.Equal(HttpStatusCode.NotFound, (await Assert.ThrowsAsync<ClientException>(() => api.Versions.DownloadPackage(versionId))).StatusCode);
    }

    [Fact]
    public async Task RequestWithoutIssuedToken_IsUnauthorized()
    {
        // This client sends no Authorization header.
        var api = new ToolsApi(new HttpClient { BaseAddress = server.Address });

        var error = await Assert.ThrowsAsync<ClientException>(() => api.Roles.GetAll());

        Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
    }

    [Fact]
    public async Task UnknownRole_IsNotFound()
    {
        var api = await server.SignedInApi("admin@example.org");

        // No role has an id of 999 999, so the call ends in a 404.
        var error = await Assert.ThrowsAsync<ClientException>(() => api.Users.AddRoleToUser("admin@example.org", 999_999));

        Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
    }
}
