using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.DTOs.PublicLink;

namespace IxreVex.ServerStandIn;

/// <summary>
/// The endpoints. Hosts are told apart by their first label only where it matters: the rest of the host
/// name is the domain (clientgateway.a.test and filecache01.a.test both serve domain a.test).
/// </summary>
public static class StandIn
{
    private static readonly RSA SigningKey = RSA.Create(2048);
    private const string KeyId = "stand-in";

    public static WebApplication Build(string[] args, Action<WebApplicationBuilder>? configure = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton<ServerState>();
        // The client's DTOs keep some members as public fields (ShareDto.AclToken, ClientLoginDto.Cookie).
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.IncludeFields = true);
        configure?.Invoke(builder);
        var app = builder.Build();
        var state = app.Services.GetRequiredService<ServerState>();

        // Every request is logged. A domain marked down fails the way an unreachable host does for the
        // client's HttpClient (in-process, the exception reaches the caller as thrown).
        app.Use(async (context, next) =>
        {
            var domain = DomainOf(context);
            lock (state.Sync)
            {
                state.Requests.Add($"{context.Request.Method} {context.Request.Host}{context.Request.Path}{context.Request.QueryString}");
                if (state.DownDomains.Contains(domain))
                {
                    throw new HttpRequestException($"{context.Request.Host} is unreachable", new SocketException((int)SocketError.HostUnreachable));
                }
            }
            await next();
        });

        // Gateway and file cache want a bearer token that the token endpoint issued and that is still known.
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/api"))
            {
                var header = context.Request.Headers.Authorization.ToString();
                var token = header.StartsWith("Bearer ") ? header["Bearer ".Length..] : "";
                string? userId;
                lock (state.Sync) state.AccessTokens.TryGetValue(token, out userId);
                if (userId == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                context.Items["userId"] = userId;
            }
            await next();
        });

        MapSignIn(app, state);
        MapGateway(app, state);
        MapFileCache(app, state);
        return app;
    }

    private static string DomainOf(HttpContext context)
    {
        var host = context.Request.Host.Host;
        var dot = host.IndexOf('.');
        return dot < 0 ? host : host[(dot + 1)..];
    }

    private static object Wrap(object? data) => new { data };

    // ---- Sign-in: discovery, signing keys, token endpoint (refresh only; the browser sign-in runs on Windows) ----

    private static void MapSignIn(WebApplication app, ServerState state)
    {
        app.MapGet("/.well-known/openid-configuration", (HttpContext context) =>
        {
            var issuer = $"{context.Request.Scheme}://{context.Request.Host}";
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = issuer + "/connect/authorize",
                ["token_endpoint"] = issuer + "/connect/token",
                ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                ["jwks_uri"] = issuer + "/.well-known/jwks",
                ["response_types_supported"] = new[] { "code" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
            });
        });

        app.MapGet("/.well-known/jwks", () =>
        {
            var p = SigningKey.ExportParameters(false);
            return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = KeyId, n = Base64Url(p.Modulus!), e = Base64Url(p.Exponent!) } } });
        });

        app.MapPost("/connect/token", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            string? userId = null;
            lock (state.Sync)
            {
                if (form["grant_type"] == "refresh_token" && state.RefreshTokens.Remove(form["refresh_token"].ToString(), out userId))
                {
                    var issuer = $"{context.Request.Scheme}://{context.Request.Host}";
                    var user = state.Users[userId];
                    var access = CreateJwt(issuer, user);
                    var refresh = ServerState.NewId();
                    state.AccessTokens[access] = userId;
                    state.RefreshTokens[refresh] = userId;
                    return Results.Json(new { access_token = access, refresh_token = refresh, token_type = "Bearer", expires_in = 3600 });
                }
            }
            return Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
        });
    }

    /// <summary>An RS256 access token carrying sub, primary_domain and domains, as the client reads them.</summary>
    private static string CreateJwt(string issuer, UserDto user)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var domains = user.Domains ?? new();
        var payload = new Dictionary<string, object?>
        {
            ["iss"] = issuer, ["aud"] = "domain_api", ["sub"] = user.Id, ["iat"] = now, ["nbf"] = now, ["exp"] = now + 3600,
            ["jti"] = ServerState.NewId(),
            ["primary_domain"] = domains.FirstOrDefault(d => d.IsPrimary)?.Domain,
            ["domains"] = domains.Where(d => !d.IsPrimary).Select(d => d.Domain).ToArray(),
        };
        var header = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid = KeyId }));
        var body = Base64Url(JsonSerializer.SerializeToUtf8Bytes(payload));
        var signature = SigningKey.SignData(Encoding.ASCII.GetBytes(header + "." + body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return header + "." + body + "." + Base64Url(signature);
    }

    private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    // ---- Client gateway ----

    private static void MapGateway(WebApplication app, ServerState state)
    {
        app.MapGet("/api/users/{userId}/shares", (string userId, HttpContext context) =>
        {
            lock (state.Sync) return Results.Ok(Wrap(state.Shares.Values.Where(s => s.Domain == DomainOf(context)).ToList()));
        });

        app.MapGet("/api/users/{userId}/companies", (string userId) =>
        {
            lock (state.Sync) return Results.Ok(Wrap(state.Companies.GetValueOrDefault(userId) ?? new()));
        });

        app.MapGet("/api/users/{userId}/userprofile", (string userId) =>
        {
            lock (state.Sync) return state.Users.TryGetValue(userId, out var user) ? Results.Ok(Wrap(user)) : Results.NotFound();
        });

        app.MapGet("/api/users/{userId}/devices", (string userId) =>
        {
            lock (state.Sync) return Results.Ok(Wrap(state.Devices.GetValueOrDefault(userId) ?? new()));
        });

        app.MapGet("/api/client/fullprofile", (HttpContext context) =>
        {
            lock (state.Sync)
            {
                var managed = state.Shares.Values.Where(s => s.Domain == DomainOf(context))
                    .Select(s => new ManagedShare
                    {
                        ShareId = s.Id, ShareName = s.Name, CompanyName = s.CompanyName, ShareType = s.ShareType, ParentShareId = s.ParentShareId,
                        ShareAcl = new ShareAcl { ShareId = s.Id!, AclToken = s.AclToken, AclType = s.AclType.GetValueOrDefault() },
                    })
                    .ToList();
                return Results.Ok(Wrap(new ClientLoginDto { Cookie = "cookie-" + context.Items["userId"], ManagedShares = managed, Groups = new() }));
            }
        });

        // Changes of a share after tickFrom, oldest first, at most tickTake of them. LargestTick is the last tick
        // sent, or the share's tick once nothing more is left, which ends the client's paging.
        app.MapGet("/api/client/catchup", (string token, string shareId, long tickFrom, long tickTake) =>
        {
            lock (state.Sync)
            {
                if (!state.Shares.TryGetValue(shareId, out var share) || share.AclToken != token)
                {
                    return Results.NotFound();
                }
                var changed = state.Files.Values.Where(f => f.ShareId == shareId && f.Tick > tickFrom).OrderBy(f => f.Tick).ToList();
                var batch = changed.Take((int)tickTake).ToList();
                long largest = batch.Count < changed.Count ? batch.Last().Tick!.Value : share.ShareTick;
                return Results.Ok(new CatchupDto { RfVirtualFiles = batch, ShareTick = share.ShareTick, LargestTick = largest, FullCatchup = tickFrom == 0 });
            }
        });

        app.MapGet("/api/shares/{shareId}/virtualFiles/{virtualFileId}", (string shareId, string virtualFileId) =>
        {
            lock (state.Sync)
            {
                return state.Files.TryGetValue(virtualFileId, out var file) && file.ShareId == shareId && !file.Deleted
                    ? Results.Ok(Wrap(file)) : Results.NotFound();
            }
        });

        app.MapPost("/api/publiclinks", (CreatePublicLinkDto dto, HttpContext context) =>
        {
            lock (state.Sync)
            {
                if (dto.InternalName == null || !state.Files.ContainsKey(dto.InternalName))
                {
                    return Results.NotFound();
                }
                state.Links.Add(dto);
                return Results.Json(Wrap(new PublicLinkResultDto { FullLink = $"https://share.{DomainOf(context)}/l/{state.Links.Count}" }), statusCode: StatusCodes.Status201Created);
            }
        });
    }

    // ---- File cache: client journal (metadata, rename, move, delete, lock), content upload and download ----

    private static void MapFileCache(WebApplication app, ServerState state)
    {
        app.MapPut("/api/clientjournal", (PutClientJournalDto dto, HttpContext context) =>
        {
            var userId = (string)context.Items["userId"]!;
            var sent = dto.RfVirtualFile;
            lock (state.Sync)
            {
                state.Files.TryGetValue(sent.InternalName ?? "", out var file);
                var type = dto.ClientJournalEventType?.ToString();
                if (type is "Create" or "Update")
                {
                    if (sent.ShareId == null || !state.Shares.ContainsKey(sent.ShareId))
                    {
                        return Results.NotFound();
                    }
                    if (file == null)
                    {
                        file = sent;
                        file.InternalName = ServerState.NewId();
                        // The client's journal entry says a folder by its attributes only.
                        file.IsFile = sent.Attributes?.HasFlag(FileAttributes.Directory) != true;
                        file.FileLock ??= new FileLockDto();
                        file.SubShareIds ??= new();
                        state.Files[file.InternalName] = file;
                    }
                    else
                    {
                        file.PublicName = sent.PublicName;
                        file.EndOfFile = sent.EndOfFile;
                        file.LastWriteTime = sent.LastWriteTime;
                    }
                    file.User = userId;
                    string? url = null;
                    if (file.IsFile)
                    {
                        // A new version; its content comes to the upload URL, or is empty.
                        file.UploadName = ServerState.NewId();
                        if (file.EndOfFile > 0)
                        {
                            state.PendingUploads[dto.TransmitId] = file.InternalName!;
                            url = $"https://{context.Request.Host}/api/uploads/{dto.TransmitId}";
                        }
                        else
                        {
                            state.Contents[file.UploadName] = Array.Empty<byte>();
                        }
                    }
                    state.Touch(file);
                    var answer = new PutClientJournalDto { TransmitId = dto.TransmitId, ClientJournalEventType = dto.ClientJournalEventType, DeviceId = dto.DeviceId, RfVirtualFile = file };
                    return Results.Ok(new UploadClientJournalResponse { Code = FileResponseCode.Success, ClientJournalEvent = answer, IsLargeFile = url != null, Url = url });
                }

                if (file == null || file.Deleted)
                {
                    return Results.BadRequest();
                }
                var lockedByOther = file.FileLock?.IsLocked == true && file.FileLock.LockedBy != userId;
                switch (type)
                {
                    case "Rename":
                        file.PublicName = sent.PublicName;
                        break;
                    case "Move" or "MoveFile":
                        file.ParrentId = sent.ParrentId;
                        break;
                    case "Delete":
                        file.Deleted = true;
                        break;
                    case "LockFile" or "Lock" or "FileLocked" or "UnlockFile" or "Unlock" or "FileUnlocked":
                        if (lockedByOther)
                        {
                            return Results.StatusCode(StatusCodes.Status403Forbidden);
                        }
                        var locking = !type.Contains("nlock");
                        file.FileLock = new FileLockDto { IsLocked = locking, LockedBy = locking ? userId : null, LockTime = locking ? DateTime.UtcNow.Ticks : 0 };
                        break;
                    default:
                        return Results.BadRequest();
                }
                state.Touch(file);
                return Results.Ok(Wrap(file));
            }
        });

        app.MapPut("/api/uploads/{transmitId}", async (string transmitId, HttpContext context) =>
        {
            using var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            lock (state.Sync)
            {
                if (!state.PendingUploads.Remove(transmitId, out var fileId))
                {
                    return Results.NotFound();
                }
                var file = state.Files[fileId];
                state.Contents[file.UploadName!] = body.ToArray();
                file.EndOfFile = body.Length;
                state.Touch(file);
                return Results.Ok(Wrap(file));
            }
        });

        // The file's current content; the id is a version (UploadName) or the file's own id.
        app.MapGet("/api/shares/{shareId}/virtualFiles/{virtualFileId}/content", (string shareId, string virtualFileId) =>
        {
            lock (state.Sync)
            {
                var file = state.Files.Values.FirstOrDefault(f => f.ShareId == shareId && !f.Deleted && (f.UploadName == virtualFileId || f.InternalName == virtualFileId));
                return file?.UploadName != null && state.Contents.TryGetValue(file.UploadName, out var content)
                    ? Results.Bytes(content, "application/octet-stream") : Results.NotFound();
            }
        });
    }
}
