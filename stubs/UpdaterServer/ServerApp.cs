// Stand-in for the update server (not to be had): the v1 API, sign-in and the self-update feed.
using System.Net;
using System.Text;
using System.Text.Json;
using JalmeTra.Updater.Dto.Abstractions;
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Enums;
using JalmeTra.Updater.Dto.Products;
using JalmeTra.Updater.Dto.Roles;
using JalmeTra.Updater.Dto.Users;
using JalmeTra.Updater.Dto.Versions;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;

namespace UpdaterServer;

public static class ServerApp
{
    /// <summary>
    /// The server with its routes, not yet started; its address comes from the settings or --urls.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });
        // Its own file name, so that it does not meet the client's appsettings.json in a test's
        // output; the command line still overrides it.
        builder.Configuration.AddJsonFile("updaterserver.json").AddCommandLine(args);
        builder.Services.AddSingleton<Store>();
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();

        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/v1") && EmailOf(context, store) is null)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            await next();
        });

        MapSignIn(app, store);
        app.MapGet("icons/{id:long}", (long id) =>
        {
            lock (store.Lock)
            {
                return store.Icons.TryGetValue(id, out var icon)
                    ? Results.File(icon.Bytes, new FileExtensionContentTypeProvider()
                        .TryGetContentType(icon.FileName, out var type) ? type : "application/octet-stream")
                    : Results.NotFound();
            }
        });
        MapCrud(app.MapGroup("v1/Products"), store, store.Products,
            (ProductDto p, string s) => p.Name.Contains(s, StringComparison.OrdinalIgnoreCase),
            (ProductDto p, CreateUpdateProductDto d) => { p.Name = d.Name; p.WebSite = d.WebSite; p.Telegram = d.Telegram; });
        MapCrud(app.MapGroup("v1/Roles"), store, store.Roles,
            (RoleDto r, string s) => r.Name.Contains(s, StringComparison.OrdinalIgnoreCase),
            (RoleDto r, CreateUpdateRoleDto d) => r.Name = d.Name);
        var users = app.MapGroup("v1/Users");
        MapCrud(users, store, store.Users,
            (UserDto u, string s) => (u.Name ?? "").Contains(s, StringComparison.OrdinalIgnoreCase)
                                     || (u.Email ?? "").Contains(s, StringComparison.OrdinalIgnoreCase),
            (UserDto u, CreateUpdateUserDto d) => { u.Name = d.Name; u.Email = d.Email; u.Roles = d.Roles?.ToList() ?? []; });
        MapUserRoles(users, store);
        MapAddins(app.MapGroup("v1/Addins"), store);
        MapVersions(app.MapGroup("v1/Versions"), store);

        var updates = Path.Combine(AppContext.BaseDirectory, app.Configuration["UpdatesFolder"] ?? "updates");
        if (Directory.Exists(updates))
        {
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(updates),
                RequestPath = "/updates",
                ServeUnknownFileTypes = true
            });
        }

        return app;
    }

    private static string? EmailOf(HttpContext context, Store store)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.Ordinal))
        {
            return null;
        }

        lock (store.Lock)
        {
            return store.AccessTokens.GetValueOrDefault(header["Bearer ".Length..]);
        }
    }

    private static void MapSignIn(WebApplication app, Store store)
    {
        app.MapGet("connect/login", () => Results.Content(
            """
            <!DOCTYPE html><html><head><meta charset="utf-8"><title>Вход</title></head><body>
            <form method="post"><label>Email <input name="email" type="email" required></label>
            <button type="submit">Войти</button></form></body></html>
            """, "text/html; charset=utf-8"));

        app.MapPost("connect/login", async (HttpRequest request) =>
        {
            var email = (await request.ReadFormAsync())["email"].ToString();
            if (string.IsNullOrWhiteSpace(email))
            {
                return Results.BadRequest("email");
            }

            var code = NewSecret();
            lock (store.Lock)
            {
                store.Codes[code] = email;
                store.UserByEmail(email);
            }

            return Results.Redirect($"{app.Configuration["ClientScheme"]}://auth?code={code}");
        });

        // A code, or a refresh token, is taken once and exchanged for new tokens.
        IResult Exchange(Dictionary<string, string> issued, string? secret, string name)
        {
            lock (store.Lock)
            {
                return secret is not null && issued.Remove(secret, out var email)
                    ? Results.Json(IssueToken(store, email, app.Configuration.GetValue("TokenLifetime", 3600)))
                    : Results.BadRequest(name);
            }
        }

        app.MapGet("connect/token", (string? code) => Exchange(store.Codes, code, "code"));
        app.MapGet("connect/refresh", (string? refreshToken) => Exchange(store.RefreshTokens, refreshToken, "refreshToken"));
    }

    /// <summary>
    /// TokenData's JSON fields; the access token is an unsigned JWT with an email claim.
    /// </summary>
    private static Dictionary<string, object> IssueToken(Store store, string email, int lifetime)
    {
        var expires = DateTimeOffset.UtcNow.AddSeconds(lifetime).ToUnixTimeSeconds();
        var payload = JsonSerializer.Serialize(new { email, exp = expires, jti = NewSecret() });
        var accessToken = Base64Url("""{"alg":"none","typ":"JWT"}""") + "." + Base64Url(payload) + ".";
        var refreshToken = NewSecret();
        store.AccessTokens[accessToken] = email;
        store.RefreshTokens[refreshToken] = email;
        return new()
        {
            ["access_token"] = accessToken,
            ["id_token"] = accessToken,
            ["refresh_token"] = refreshToken,
            ["expires_in"] = lifetime,
            ["token_type"] = "Bearer",
            ["scope"] = "api"
        };
    }

    private static string Base64Url(string text) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static string NewSecret() => Guid.NewGuid().ToString("N");

    private static IEnumerable<T> Page<T>(IEnumerable<T> items, HttpRequest request)
    {
        var skip = int.TryParse(request.Query["skip"], out var s) ? s : 0;
        var limit = int.TryParse(request.Query["limit"], out var l) ? l : 20;
        return items.Skip(skip).Take(limit);
    }

    private static void MapReads<TDto>(RouteGroupBuilder group, Store store, List<TDto> records,
        Func<TDto, string, bool> matches)
        where TDto : BaseDto
    {
        group.MapGet("", (HttpRequest request) =>
        {
            var search = request.Query["search"].ToString();
            lock (store.Lock)
            {
                return Results.Json(Page(records.Where(r => search.Length == 0 || matches(r, search)), request).ToList());
            }
        });
        group.MapGet("all", () =>
        {
            lock (store.Lock)
            {
                return Results.Json(records.ToList());
            }
        });
        group.MapGet("{id:long}", (long id) =>
        {
            lock (store.Lock)
            {
                var record = records.FirstOrDefault(r => r.Id == id);
                return record is null ? Results.NotFound() : Results.Json(record);
            }
        });
    }

    private static void MapCrud<TDto, TInput>(RouteGroupBuilder group, Store store, List<TDto> records,
        Func<TDto, string, bool> matches, Action<TDto, TInput> apply)
        where TDto : BaseDto, new()
    {
        MapReads(group, store, records, matches);
        group.MapPost("", (TInput input) =>
        {
            var record = new TDto { Id = store.NextId(), Created = DateTime.UtcNow };
            lock (store.Lock)
            {
                apply(record, input);
                records.Add(record);
            }

            return Results.Json(new BaseDto { Id = record.Id, Created = record.Created });
        });
        group.MapPatch("{id:long}", (long id, TInput input) =>
        {
            lock (store.Lock)
            {
                var record = records.FirstOrDefault(r => r.Id == id);
                if (record is null)
                {
                    return Results.NotFound();
                }

                apply(record, input);
                return Results.Ok();
            }
        });
        group.MapDelete("{id:long}", (long id) =>
        {
            lock (store.Lock)
            {
                return records.RemoveAll(r => r.Id == id) == 0 ? Results.NotFound() : Results.Ok();
            }
        });
    }

    private static void MapUserRoles(RouteGroupBuilder users, Store store)
    {
        IResult Change(IEnumerable<string> emails, long roleId, bool add)
        {
            lock (store.Lock)
            {
                var role = store.Roles.FirstOrDefault(r => r.Id == roleId);
                if (role is null)
                {
                    return Results.NotFound("role");
                }

                if (emails.Any(string.IsNullOrWhiteSpace))
                {
                    return Results.BadRequest("email");
                }

                foreach (var user in emails.Select(store.UserByEmail))
                {
                    user.Roles.RemoveAll(r => r.Id == roleId);
                    if (add)
                    {
                        user.Roles.Add(role);
                    }
                }

                return Results.Ok();
            }
        }

        users.MapPost("role", (string email, long roleId) => Change([email], roleId, true));
        users.MapPost("roles/add", (UpdateRoleForUsersDto dto) => Change(dto.Emails, dto.RoleId, true));
        users.MapPost("roles/remove", (UpdateRoleForUsersDto dto) => Change(dto.Emails, dto.RoleId, false));
    }

    private static void MapAddins(RouteGroupBuilder addins, Store store)
    {
        async Task<IResult> Save(HttpRequest request, AddinDto addin, bool isNew)
        {
            var form = await request.ReadFormAsync();
            var icon = form.Files["file"];
            if (!Enum.TryParse<AppType>(form["AppType"], out var appType) || icon is null)
            {
                return Results.BadRequest("AppType, file");
            }

            using var bytes = new MemoryStream();
            await icon.CopyToAsync(bytes);
            lock (store.Lock)
            {
                addin.Name = form["Name"].ToString();
                addin.Title = form["Title"].ToString();
                addin.Description = form["Description"].ToString();
                addin.IsExternalTool = bool.TryParse(form["IsExternalTool"], out var external) && external;
                addin.AppType = appType;
                addin.Product = form["Product"].ToString();
                addin.IconUrl = $"{request.Scheme}://{request.Host}/icons/{addin.Id}";
                store.Icons[addin.Id] = new StoredFile(icon.FileName, bytes.ToArray());
                if (isNew)
                {
                    store.Addins.Add(addin);
                }
            }

            return isNew ? Results.Json(new BaseDto { Id = addin.Id, Created = addin.Created }) : Results.Ok();
        }

        AddinDto? Find(long id) => store.Addins.FirstOrDefault(a => a.Id == id);

        MapReads(addins, store, store.Addins,
            (a, s) => a.Name.Contains(s, StringComparison.OrdinalIgnoreCase) || a.Title.Contains(s, StringComparison.OrdinalIgnoreCase));
        addins.MapPost("", (HttpRequest request) =>
            Save(request, new AddinDto { Id = store.NextId(), Created = DateTime.UtcNow }, true));
        addins.MapPatch("{id:long}", async (HttpRequest request, long id) =>
        {
            AddinDto? addin;
            lock (store.Lock)
            {
                addin = Find(id);
            }

            return addin is null ? Results.NotFound() : await Save(request, addin, false);
        });
        addins.MapDelete("{id:long}", (long id) =>
        {
            lock (store.Lock)
            {
                store.Versions.RemoveAll(v => v.AddinId == id);
                return store.Addins.RemoveAll(a => a.Id == id) == 0 ? Results.NotFound() : Results.Ok();
            }
        });

        addins.MapPost("{id:long}/versions", async (HttpRequest request, long id) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files["file"];
            if (!Enum.TryParse<VersionType>(form["Type"], out var type) || file is null || !Version.TryParse(form["Number"], out _))
            {
                return Results.BadRequest("Number, Type, file");
            }

            using var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            lock (store.Lock)
            {
                if (Find(id) is null)
                {
                    return Results.NotFound();
                }

                var dto = new VersionDto
                {
                    Id = store.NextId(), Created = DateTime.UtcNow, Type = type,
                    Number = form["Number"].ToString(), ReleaseNotes = form["ReleaseNotes"].ToString()
                };
                store.Versions.Add(new StoredVersion { AddinId = id, Dto = dto, Package = new StoredFile(file.FileName, bytes.ToArray()) });
                return Results.Json(new BaseDto { Id = dto.Id, Created = dto.Created });
            }
        });
        addins.MapGet("{id:long}/versions", (HttpRequest request, long id) =>
        {
            lock (store.Lock)
            {
                return Find(id) is null ? Results.NotFound() : Results.Json(Page(NewestFirst(store, id), request).ToList());
            }
        });
        addins.MapGet("{id:long}/versions/actual", (long id) =>
        {
            lock (store.Lock)
            {
                var actual = NewestFirst(store, id).FirstOrDefault();
                return actual is null ? Results.NotFound() : Results.Json(actual);
            }
        });
    }

    private static IEnumerable<VersionDto> NewestFirst(Store store, long addinId) =>
        store.Versions.Where(v => v.AddinId == addinId).Select(v => v.Dto).OrderByDescending(v => v.Id).ToList();

    private static void MapVersions(RouteGroupBuilder versions, Store store)
    {
        StoredVersion? Find(long id) => store.Versions.FirstOrDefault(v => v.Dto.Id == id);

        versions.MapGet("{id:long}", (long id) =>
        {
            lock (store.Lock)
            {
                return Find(id) is { } version
                    ? Results.File(version.Package.Bytes, "application/octet-stream", version.Package.FileName)
                    : Results.NotFound();
            }
        });
        versions.MapPatch("{id:long}", (long id, CreateUpdateVersionDto dto) =>
        {
            lock (store.Lock)
            {
                if (Find(id) is not { } version)
                {
                    return Results.NotFound();
                }

                version.Dto.Type = dto.Type;
                version.Dto.Number = dto.Number;
                version.Dto.ReleaseNotes = dto.ReleaseNotes;
                return Results.Ok();
            }
        });
        versions.MapDelete("{id:long}", (long id) =>
        {
            lock (store.Lock)
            {
                return store.Versions.RemoveAll(v => v.Dto.Id == id) == 0 ? Results.NotFound() : Results.Ok();
            }
        });
    }
}
