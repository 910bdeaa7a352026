// The Sdk's example: signs in at the server, then adds and reads records through ToolsApi.
// Arguments: server address, email, icon file, package file, folder for the downloaded package.
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using BimLab.Api.Sdk.Utils;
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Enums;
using JalmeTra.Updater.Dto.Products;
using JalmeTra.Updater.Dto.Roles;
using JalmeTra.Updater.Dto.Users;
using JalmeTra.Updater.Dto.Versions;
using JalmeTra.Updater.Sdk;
using Newtonsoft.Json.Linq;

// Without all five arguments the program prints its usage line and ends with exit code 1; a full
// run ends with 0.
if (args.Length < 5)
{
    Console.WriteLine("SdkExample <server> <email> <icon file> <package file> <download folder>");
    return 1;
}

var (server, email, icon, package, folder) = (args[0], args[1], args[2], args[3], args[4]);
// Redirects are turned off so that the answer to the login form keeps its Location header, which
// the next lines read, instead of being followed.
var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(server) };

// Sign-in as the browser does it: the login form redirects to the client's link with a code.
var login = await client.PostAsync("connect/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email }));
// Takes the text after "code=" up to the next "&" or the end of the link, so
// "…/callback?code=abc&state=x" gives "abc".
var code = Regex.Match(login.Headers.Location!.OriginalString, "code=([^&]+)").Groups[1].Value;
// The code is exchanged for a JSON object whose "access_token" field becomes the bearer token.
var token = await client.GetDataAsync<JObject>("connect/token?code=" + code);
// Set on the shared client, so every later request, including those ToolsApi makes through this
// client, carries the token.
client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]!);
Console.WriteLine($"Signed in as {email}");

var api = new ToolsApi(client);
foreach (var name in new[] { "Tester", "Admin" })
{
    // A role is added only when a search for its name finds none.
    if ((await api.Roles.Get(new SearchDataQueryDto { Search = name })).Count == 0)
    {
        Console.WriteLine($"Role {name}: id {(await api.Roles.Add(new CreateUpdateRoleDto { Name = name })).Id}");
    }
}

// The product is named "Tools", and the add-in below refers to it by that name.
var product = await api.Products.Add(new CreateUpdateProductDto { Name = "Tools", WebSite = "https://example.org", Telegram = "https://t.me/example" });
Console.WriteLine($"Product Tools: id {product.Id}, created {product.Created:u}");

// The icon goes as a file path beside the DTO rather than as a field of it.
var addin = await api.Addins.Add(new CreateUpdateAddinDto
{
    Name = "Metal", Title = "Сборка модели арматуры", Description = "Пример", AppType = AppType.Revit, Product = "Tools"
}, icon);
// The add-in is read back to print the IconUrl the server gives it.
Console.WriteLine($"Add-in Metal: id {addin.Id}, icon at {(await api.Addins.Get(addin.Id)).IconUrl}");

// The package file becomes version 1.0.0 of the add-in, of type Release.
await api.Addins.UploadVersion(addin.Id, new CreateUpdateVersionDto { Number = "1.0.0", ReleaseNotes = "Первая версия", Type = VersionType.Release }, package);
foreach (var version in await api.Addins.GetVersions(addin.Id))
{
    Console.WriteLine($"Version {version.Number} ({version.Type}): id {version.Id}, {version.ReleaseNotes}");
}

var actual = await api.Addins.GetActualVersion(addin.Id);
var versions = api.Versions;
// The handler is attached before DownloadPackage starts, so it receives that download's progress.
versions.ProgressChanged += (_, e) => Console.WriteLine($"Downloaded {e.TotalBytesDownloaded} of {e.TotalFileSize} bytes ({e.ProgressPercentage}%)");
var file = await versions.DownloadPackage(actual.Id);
// The file name comes from the server's answer, joined to the folder given as the fifth argument.
var saved = Path.Combine(folder, file.FileName);
await File.WriteAllBytesAsync(saved, file.Bytes);
var uploaded = await File.ReadAllBytesAsync(package);
// Compares the downloaded bytes with the uploaded file one by one, so "True" shows that the
// package came back unchanged.
Console.WriteLine($"Package {file.FileName} saved to {saved}, {file.Bytes.Length} bytes, same as uploaded: {file.Bytes.AsSpan().SequenceEqual(uploaded)}");

// First throws when the search finds nothing.
var admin = (await api.Roles.Get(new SearchDataQueryDto { Search = "Admin" })).First();
// One role is given through the single-user call and the other through the call that takes a list
// of emails.
await api.Users.AddRoleToUser(email, admin.Id);
await api.Users.AddRoleToUsers(new UpdateRoleForUsersDto { Emails = [email], RoleId = (await api.Roles.Get(new SearchDataQueryDto { Search = "Tester" })).First().Id });
Console.WriteLine($"Roles of {email}: {string.Join(", ", await api.Users.GetUserRoles(new SearchDataQueryDto { Search = email }))}");
return 0;
