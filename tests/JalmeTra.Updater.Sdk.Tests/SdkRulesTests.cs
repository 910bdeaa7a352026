/*
 * Checks rules ToolsApi applies on the client side, with HandlerDouble giving fixed answers
 * instead of a server: how role names are mapped, how queries and multipart forms are built, when
 * a download fails, and how an error status and body reach the caller.
 */
using System.Net;
using BimLab.Api.Sdk.Exceptions;
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Enums;
using JalmeTra.Updater.Sdk.Enums;

namespace JalmeTra.Updater.Sdk.Tests;

public class SdkRulesTests
{
    [Fact]
    public async Task GetUserRoles_MapsNamesIgnoringCase_UnknownBecomesUndefined()
    {
        var api = HandlerDouble.Api(_ => HandlerDouble.Json(
            """[{"Id":1,"Email":"a@b.c","Roles":[{"Name":"tester"},{"Name":"Admin"},{"Name":"Boss"}]}]"""), out var handler);

        var roles = await api.Users.GetUserRoles(new SearchDataQueryDto { Search = "a@b.c" });

        // "tester" maps to Tester despite its case, and "Boss", which matches no role, becomes
        // Undefined.
        Assert.Equal([Role.Tester, Role.Admin, Role.Undefined], roles);
        // The defaults Limit=20 and Skip=0 are sent, and the @ of the email is escaped as %40.
        Assert.Equal("/v1/Users?Limit=20&Skip=0&Search=a%40b.c", handler.LastRequest!.RequestUri!.PathAndQuery);
    }

    [Theory]
    [InlineData("Tools", true)]
    [InlineData(" ", false)]
    public async Task AddinAdd_SendsMultipartForm_ProductOnlyWhenGiven(string product, bool hasProduct)
    {
        // The icon file holds plain text so its content can be found in the multipart body.
        var icon = Path.GetTempFileName();
        await File.WriteAllTextAsync(icon, "icon-bytes");
        var api = HandlerDouble.Api(_ => HandlerDouble.Json("""{"Id":7}"""), out var handler);

        var created = await api.Addins.Add(new CreateUpdateAddinDto
        {
            Name = "Metal", Title = "Сборка", Description = "d", IsExternalTool = true, AppType = AppType.Autocad, Product = product
        }, icon);

        Assert.Equal(7, created.Id);
        Assert.Equal(HttpMethod.Post, handler.LastRequest!.Method);
        Assert.Equal("/v1/Addins", handler.LastRequest.RequestUri!.AbsolutePath);
        Assert.Contains("name=AppType", handler.LastBody);
        Assert.Contains("Autocad", handler.LastBody);
        Assert.Contains("icon-bytes", handler.LastBody);
        // A Product made only of blanks, as in " ", leaves the Product field out of the form.
        Assert.Equal(hasProduct, handler.LastBody!.Contains("name=Product"));
    }

    [Fact]
    public async Task DownloadPackage_WithoutFileName_FailsAsBadRequest()
    {
        // The answer has status 200 but no file name, and DownloadPackage still fails with
        // BadRequest.
        var api = HandlerDouble.Api(_ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent([1]) }, out _);

        var error = await Assert.ThrowsAsync<ClientException>(() => api.Versions.DownloadPackage(5));

        Assert.Equal(HttpStatusCode.BadRequest, error.StatusCode);
    }

    [Fact]
    public async Task ErrorStatus_SurfacesAsClientException_WithStatusAndBody()
    {
        var api = HandlerDouble.Api(_ => HandlerDouble.Json("нет такой записи", HttpStatusCode.NotFound), out _);

        var error = await Assert.ThrowsAsync<ClientException>(() => api.Products.Get(42));

        Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
        // The error's Response is the answer's body text, as sent.
        Assert.Equal("нет такой записи", error.Response);
    }
}
