using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Shares;

namespace IxreVex.ServerStandIn;

/// <summary>
/// Everything the stand-in knows, in memory. Calls take <see cref="Sync"/> while they read or change it.
/// </summary>
public class ServerState
{
    public readonly object Sync = new();

    /// <summary>By user id. <see cref="UserDto.Domains"/> says which domains the user's tokens name.</summary>
    public Dictionary<string, UserDto> Users { get; } = new();
    public Dictionary<string, List<CompanyDto>> Companies { get; } = new();
    public Dictionary<string, List<DeviceDto>> Devices { get; } = new();

    /// <summary>By share id; <see cref="ShareDto.Domain"/> says which gateway serves the share.</summary>
    public Dictionary<string, ShareDto> Shares { get; } = new();

    /// <summary>By server id (<see cref="VirtualFileDto.InternalName"/>).</summary>
    public Dictionary<string, VirtualFileDto> Files { get; } = new();

    /// <summary>File content by version (<see cref="VirtualFileDto.UploadName"/>).</summary>
    public Dictionary<string, byte[]> Contents { get; } = new();

    /// <summary>Upload URLs handed out by the journal and not used yet: transmit id → file id.</summary>
    public Dictionary<string, string> PendingUploads { get; } = new();

    public List<CreatePublicLinkDto> Links { get; } = new();

    public Dictionary<string, string> RefreshTokens { get; } = new();
    public Dictionary<string, string> AccessTokens { get; } = new();

    /// <summary>Domains whose hosts drop every connection.</summary>
    public HashSet<string> DownDomains { get; } = new();

    /// <summary>"METHOD host/path?query" of every request, in arrival order.</summary>
    public List<string> Requests { get; } = new();

    public void Reset()
    {
        lock (Sync)
        {
            Users.Clear(); Companies.Clear(); Devices.Clear(); Shares.Clear(); Files.Clear(); Contents.Clear();
            PendingUploads.Clear(); Links.Clear(); RefreshTokens.Clear(); AccessTokens.Clear(); DownDomains.Clear(); Requests.Clear();
        }
    }

    public static string NewId() => Guid.NewGuid().ToString("N");

    public ShareDto AddShare(string domain, string name)
    {
        var share = new ShareDto
        {
            Id = NewId(), Name = name, Domain = domain, VirtualFileId = NewId(), AclToken = NewId(), AclType = ACLType.Owner, ShareIds = new(),
            TimeStamps = new TimeStampsDto { CreateTime = DateTime.UtcNow.Ticks },
        };
        lock (Sync) Shares[share.Id] = share;
        return share;
    }

    /// <summary>Adds a folder (content null) or a file under parentId (a folder id or the share id).</summary>
    public VirtualFileDto AddFile(string shareId, string parentId, string name, byte[]? content)
    {
        var now = DateTime.UtcNow;
        var file = new VirtualFileDto
        {
            InternalName = NewId(), ShareId = shareId, ParrentId = parentId, PublicName = name, IsFile = content != null,
            EndOfFile = content?.Length ?? 0, CreationTime = now, LastAccessTime = now, LastWriteTime = now,
            Attributes = content != null ? FileAttributes.Normal : FileAttributes.Directory, SubShareIds = new(),
            FileLock = new FileLockDto()
        };
        lock (Sync)
        {
            Files[file.InternalName] = file;
            if (content != null)
            {
                file.UploadName = NewId();
                Contents[file.UploadName] = content;
            }
            Touch(file);
        }
        return file;
    }

    /// <summary>Records a change of the file: the share's tick moves on and the file takes it, so catch-up sees it.</summary>
    public void Touch(VirtualFileDto file)
    {
        var share = Shares[file.ShareId!];
        share.ShareTick++;
        file.Tick = share.ShareTick;
        file.ShareTick = share.ShareTick;
    }

    /// <summary>A refresh token for the user, as sign-in would have left it in the client's credential store.</summary>
    public string IssueRefreshToken(string userId)
    {
        var token = NewId();
        lock (Sync) RefreshTokens[token] = userId;
        return token;
    }

    /// <summary>Makes every access token issued so far unknown, so the next call with one of them gets 401.</summary>
    public void ExpireAccessTokens()
    {
        lock (Sync) AccessTokens.Clear();
    }
}
