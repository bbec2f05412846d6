using AutoMapper;
using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Files;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Queries.Authorization;
using IxreVex.Client.Core.Controls.Queries.CommandRequests;
using IxreVex.Client.Core.Controls.Queries.Devices;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Users;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.ServerStandIn;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Tests.Server;

/// <summary>
/// The jobs that call the server, through MediatR as the program joins them, against the stand-in
/// seeded per test. Each test has its own domain, since the domain blocklist lives as long as the run.
/// </summary>
public class ServerJobsTests
{
    private const string UserId = "user-1";
    private readonly IMediator _mediator = TestServices.Mediator;
    private readonly ServerState _server = ServerHost.State;
    private readonly string _domain = $"d{Guid.NewGuid():N}.test";

    public ServerJobsTests()
    {
        TestDatabase.Reset();
        ServerHost.Online = true;
        _server.Reset();
        _server.Users[UserId] = new UserDto
        {
            Id = UserId, Email = "ann@example.test", FirstName = "Ann", LastName = "Lee",
            Domains = [new ClaimDto { Domain = _domain, IsPrimary = true }],
        };
        // What the browser sign-in leaves behind: a refresh token in the credential store.
        Provider.GetRequiredService<IWindowsCredentialService>().SaveCredentials(_server.IssueRefreshToken(UserId));
    }

    private static IServiceProvider Provider => TestServices.Provider;

    /// <summary>Start-up with a stored credential: the token is refreshed at the sign-in authority.</summary>
    private async Task SignInAsync() => Assert.Equal(AuthenticationState.Authenticated, await _mediator.Send(new CheckAuthorizationQuery()));

    /// <summary>The share and its files as the local database holds them after a sync.</summary>
    private async Task<Share> StoreLocallyAsync(ShareDto shareDto, params VirtualFileDto[] files)
    {
        var mapper = Provider.GetRequiredService<IMapper>();
        var share = mapper.Map<Share>(shareDto);
        await Provider.GetRequiredService<IShareRepository>().AddShare(share);
        await Provider.GetRequiredService<IVirtualFileRepository>().AddVirtualFiles(mapper.Map<List<VirtualFile>>(files));
        return share;
    }

    private PutClientJournalDto Journal(ClientJournalEventType type, VirtualFileDto file) =>
        new() { ClientJournalEventType = type, RfVirtualFile = file, DeviceId = "device-1" };

    [Fact]
    public async Task After_sign_in_the_user_companies_and_devices_are_read_and_a_blocked_device_is_seen()
    {
        _server.Companies[UserId] = [new CompanyDto { Id = "c1", Name = "Acme" }];

        await SignInAsync();
        var user = await _mediator.Send(new GetUserQuery());
        var domains = await _mediator.Send(new GetUserDomainsQuery());
        var companies = await _mediator.Send(new GetUserCompaniesQuery { Domains = domains.ToList(), UserId = user.Id });

        Assert.Equal(("Ann", _domain), (user.FirstName, user.Domains.Single().Domain));
        Assert.Equal("Acme", companies.Single().Name);
        Assert.False(await _mediator.Send(new GetIsDeviceBlockedQuery()));

        var deviceId = Provider.GetRequiredService<IAuthenticationService>().GetDeviceId();
        _server.Devices[UserId] = [new DeviceDto { DeviceId = deviceId, Status = DeviceStatus.BlockedByAdmin }];
        Assert.True(await _mediator.Send(new GetIsDeviceBlockedQuery()));
    }

    [Fact]
    public async Task When_the_gateway_answers_401_the_token_is_refreshed_and_the_call_repeated()
    {
        await SignInAsync();
        _server.ExpireAccessTokens();

        var user = await _mediator.Send(new GetUserQuery());

        Assert.Equal("Ann", user.FirstName);
        Assert.Equal(2, _server.Requests.Count(r => r.EndsWith("/connect/token")));
        Assert.Equal(2, _server.Requests.Count(r => r.Contains("/userprofile")));
    }

    [Fact]
    public async Task The_sync_reads_the_shares_and_their_changes_and_no_longer_sees_a_share_removed_on_the_server()
    {
        var share = _server.AddShare(_domain, "Team");
        var folder = _server.AddFile(share.Id, share.Id, "Docs", null);
        var file = _server.AddFile(share.Id, folder.InternalName!, "a.txt", "hello"u8.ToArray());
        await SignInAsync();
        // SyncSharesCommand and SyncVirtualFilesCommand take the CloudDriveManager, whose constructor
        // registers the sync root under the Windows user's SID: the jobs run on Windows only. These are
        // their server steps, as their handlers make them.
        var gateway = Provider.GetRequiredService<IClientGatewayService>();

        var shares = await gateway.GetUserSharesAsync(UserId, false, _domain);
        var profile = await gateway.GetFullProfileAsync(_domain);
        // As SyncSharesCommandHandler takes them: duplicate names resolved, the catch-up token from the full profile.
        await Provider.GetRequiredService<IShareRepository>().RenameDuplicates(shares);
        var token = profile!.ManagedShares!.Single(m => m.ShareId == share.Id).ShareAcl!.AclToken;
        var firstPage = await gateway.CatchupAsync(token, share.Id, 0, 1, 0, _domain);
        var nextPage = await gateway.CatchupAsync(token, share.Id, firstPage.LargestTick, 1, firstPage.LargestTick, _domain);

        Assert.Equal("Team", shares.Single().Name);
        Assert.Equal((folder.InternalName, 1L, 2L), (firstPage.RfVirtualFiles.Single().InternalName, firstPage.LargestTick, firstPage.ShareTick));
        Assert.Equal((file.InternalName, 2L), (nextPage.RfVirtualFiles.Single().InternalName, nextPage.LargestTick));

        _server.Shares.Remove(share.Id);
        Assert.Empty(await gateway.GetUserSharesAsync(UserId, false, _domain));
    }

    /// <summary>A new file in a synced folder, queued for upload as the drive's create callback queues it.</summary>
    private async Task<string> QueueUploadAsync()
    {
        var shareDto = _server.AddShare(_domain, "Team");
        var folder = _server.AddFile(shareDto.Id, shareDto.Id, "Docs", null);
        var share = await StoreLocallyAsync(shareDto, folder);
        var path = Path.Combine(TestServices.DriveFolder, "Team", "Docs", "report.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "quarterly numbers");
        await SignInAsync();
        var tempId = Guid.NewGuid().ToString("N");
        await _mediator.Send(new AddCommandRequestCommand
        {
            FullPath = path,
            TempVirtualFileId = tempId,
            Request = new UploadFileCommand
            {
                FilePath = path, Share = share, TempVirtualFileId = tempId,
                Dto = ClientJournalEventUtility.PrepareDataForUpload(null, share.Id, folder.InternalName!, "device-1", new FileInfo(path)),
            },
        });
        return path;
    }

    [Fact]
    public async Task A_queued_upload_is_replayed_to_the_server_which_then_has_the_file_with_its_content()
    {
        await QueueUploadAsync();

        // The replay ends by turning the file into an in-sync placeholder, a Cloud Files call (Windows).
        await _mediator.Send(new ExecCommandRequestCommand());

        var uploaded = _server.Files.Values.Single(f => f.PublicName == "report.txt");
        Assert.Equal("quarterly numbers", System.Text.Encoding.UTF8.GetString(_server.Contents[uploaded.UploadName!]));
        Assert.Equal(uploaded.UploadName, (await Provider.GetRequiredService<IVirtualFileRepository>().GetVirtualFileById(uploaded.InternalName!))?.VersionId);
    }

    [Fact]
    public async Task A_queued_upload_to_a_blocked_domain_sends_nothing_and_stays_queued()
    {
        var path = await QueueUploadAsync();
        Provider.GetRequiredService<DomainBlocklist>().Block(_domain);

        await _mediator.Send(new ExecCommandRequestCommand());

        Assert.DoesNotContain(_server.Requests, r => r.Contains("filecache01."));
        Assert.True(await _mediator.Send(new HasAnyCommandRequestsQuery { FullPath = path }));
    }

    [Fact]
    public async Task A_download_brings_the_file_content_into_a_local_file()
    {
        var share = _server.AddShare(_domain, "Team");
        var file = _server.AddFile(share.Id, share.Id, "a.txt", "hello"u8.ToArray());
        await SignInAsync();
        var progress = new List<int>();

        var (path, error) = await _mediator.Send(new GetFileContentQuery { ShareId = share.Id, VersionId = file.UploadName!, Domain = _domain, UpdatePercentageHandler = progress.Add });

        Assert.Null(error);
        Assert.Equal("hello", File.ReadAllText(path));
        Assert.Equal(100, progress.Last());
    }

    [Fact]
    public async Task A_download_while_offline_reports_no_internet_and_blocks_no_domain()
    {
        var share = _server.AddShare(_domain, "Team");
        var file = _server.AddFile(share.Id, share.Id, "a.txt", "hello"u8.ToArray());
        await SignInAsync();
        ServerHost.Online = false;

        var (path, error) = await _mediator.Send(new GetFileContentQuery { ShareId = share.Id, VersionId = file.UploadName!, Domain = _domain });
        ServerHost.Online = true;

        Assert.Equal((string.Empty, typeof(NoInternetConnectionError)), (path, error?.GetType()));
        Assert.DoesNotContain(_domain, Provider.GetRequiredService<DomainBlocklist>().GetBlockedDomains());
    }

    [Fact]
    public async Task Queued_rename_move_and_delete_are_replayed_to_the_server()
    {
        var shareDto = _server.AddShare(_domain, "Team");
        var folder = _server.AddFile(shareDto.Id, shareDto.Id, "Docs", null);
        var file = _server.AddFile(shareDto.Id, shareDto.Id, "a.txt", "hello"u8.ToArray());
        var share = await StoreLocallyAsync(shareDto, folder, file);
        await SignInAsync();
        var team = Path.Combine(TestServices.DriveFolder, "Team");
        var renamed = new VirtualFileDto { InternalName = file.InternalName, ShareId = share.Id, ParrentId = share.Id, PublicName = "b.txt", Path = Path.Combine(team, "a.txt"), NewPath = Path.Combine(team, "b.txt") };
        var moved = new VirtualFileDto { InternalName = file.InternalName, ShareId = share.Id, ParrentId = folder.InternalName, PublicName = "b.txt", Path = Path.Combine(team, "b.txt"), NewPath = Path.Combine(team, "Docs", "b.txt") };
        var deleted = new VirtualFileDto { InternalName = folder.InternalName, ShareId = share.Id, ParrentId = share.Id, PublicName = "Docs", Path = Path.Combine(team, "Docs") };

        await _mediator.Send(new AddCommandRequestCommand { Request = new RenameFileCommand { Share = share, Dto = Journal(ClientJournalEventType.Rename, renamed) } });
        await _mediator.Send(new AddCommandRequestCommand { Request = new MoveFileCommand { Share = share, Dto = Journal(ClientJournalEventType.Move, moved) } });
        await _mediator.Send(new AddCommandRequestCommand { Request = new DeleteFileCommand { Share = share, Dto = Journal(ClientJournalEventType.Delete, deleted) } });
        await _mediator.Send(new ExecCommandRequestCommand());

        Assert.Equal(("b.txt", folder.InternalName), (file.PublicName, file.ParrentId));
        Assert.True(folder.Deleted);
        Assert.Equal("b.txt", (await Provider.GetRequiredService<IVirtualFileRepository>().GetVirtualFileById(file.InternalName!))?.PublicName);
    }

    [Fact]
    public async Task A_move_queued_while_the_file_had_its_local_id_reaches_the_server_with_the_new_parent()
    {
        var shareDto = _server.AddShare(_domain, "Team");
        var folder = _server.AddFile(shareDto.Id, shareDto.Id, "Docs", null);
        var file = _server.AddFile(shareDto.Id, shareDto.Id, "a.txt", "hello"u8.ToArray());
        // The finished upload stored the file under its server id, its local id beside it, and its old parent.
        var stored = new VirtualFileDto { InternalName = file.InternalName, LocalVirtualFileId = "local-a", ShareId = shareDto.Id, ParrentId = shareDto.Id, PublicName = "a.txt", IsFile = true };
        var share = await StoreLocallyAsync(shareDto, folder, stored);
        await SignInAsync();
        var team = Path.Combine(TestServices.DriveFolder, "Team");
        var moved = new VirtualFileDto { InternalName = "local-a", ShareId = share.Id, ParrentId = folder.InternalName, PublicName = "a.txt", Path = Path.Combine(team, "a.txt"), NewPath = Path.Combine(team, "Docs", "a.txt") };

        var (success, _) = await _mediator.Send(new MoveFileCommand { Share = share, Dto = Journal(ClientJournalEventType.Move, moved) });

        Assert.True(success);
        Assert.Equal(folder.InternalName, file.ParrentId);
    }

    [Fact]
    public async Task A_move_the_server_refuses_fails_while_the_server_keeps_the_file_in_its_old_folder()
    {
        var shareDto = _server.AddShare(_domain, "Team");
        var file = _server.AddFile(shareDto.Id, shareDto.Id, "a.txt", "hello"u8.ToArray());
        var share = await StoreLocallyAsync(shareDto, file);
        await SignInAsync();
        var moved = new VirtualFileDto { InternalName = file.InternalName, ShareId = share.Id, ParrentId = "docs", PublicName = "a.txt" };
        ServerHost.PlainTextError = (_domain, 400, "PUT");
        try
        {
            var (success, _) = await _mediator.Send(new MoveFileCommand { Share = share, Dto = Journal(ClientJournalEventType.Move, moved) });

            Assert.False(success);
        }
        finally
        {
            ServerHost.PlainTextError = null;
        }
    }

    [Fact]
    public async Task A_rename_queued_under_local_ids_is_sent_with_the_server_ids_of_the_file_and_its_folder()
    {
        var shareDto = _server.AddShare(_domain, "Team");
        var folder = _server.AddFile(shareDto.Id, shareDto.Id, "Docs", null);
        var file = _server.AddFile(shareDto.Id, folder.InternalName!, "a.txt", "hello"u8.ToArray());
        var storedFolder = new VirtualFileDto { InternalName = folder.InternalName, LocalVirtualFileId = "local-docs", ShareId = shareDto.Id, ParrentId = shareDto.Id, PublicName = "Docs" };
        var storedFile = new VirtualFileDto { InternalName = file.InternalName, LocalVirtualFileId = "local-a", ShareId = shareDto.Id, ParrentId = folder.InternalName, PublicName = "a.txt", IsFile = true };
        var share = await StoreLocallyAsync(shareDto, storedFolder, storedFile);
        await SignInAsync();
        var docs = Path.Combine(TestServices.DriveFolder, "Team", "Docs");
        var renamed = new VirtualFileDto { InternalName = "local-a", ShareId = share.Id, ParrentId = "local-docs", PublicName = "b.txt", Path = Path.Combine(docs, "a.txt"), NewPath = Path.Combine(docs, "b.txt") };
        var journal = Journal(ClientJournalEventType.Rename, renamed);

        var (success, _) = await _mediator.Send(new RenameFileCommand { Share = share, Dto = journal });

        Assert.True(success);
        Assert.Equal("b.txt", file.PublicName);
        Assert.Equal((file.InternalName, folder.InternalName), (journal.RfVirtualFile.InternalName, journal.RfVirtualFile.ParrentId));
    }

    [Fact]
    public async Task A_file_is_locked_and_unlocked_on_the_server()
    {
        var shareDto = _server.AddShare(_domain, "Team");
        var file = _server.AddFile(shareDto.Id, shareDto.Id, "a.txt", "hello"u8.ToArray());
        var share = await StoreLocallyAsync(shareDto, file);
        await SignInAsync();

        Assert.True(await _mediator.Send(new LockOrUnlockFileCommand { Share = share, Dto = Journal(ClientJournalEventType.LockFile, file) }));
        Assert.Equal((true, UserId), (file.FileLock!.IsLocked, file.FileLock.LockedBy));

        Assert.True(await _mediator.Send(new LockOrUnlockFileCommand { Share = share, Dto = Journal(ClientJournalEventType.UnlockFile, file) }));
        Assert.False(file.FileLock!.IsLocked);
    }

    [Fact]
    public async Task A_public_link_is_created_on_the_server()
    {
        var share = _server.AddShare(_domain, "Team");
        var file = _server.AddFile(share.Id, share.Id, "a.txt", "hello"u8.ToArray());
        await SignInAsync();

        // PublicLinkCommand then puts the link on the clipboard or in a mail (Windows); this is its server step.
        var link = await Provider.GetRequiredService<IClientGatewayService>().CreatePublicLinkAsync(new CreatePublicLinkDto { ShareId = share.Id, InternalName = file.InternalName, DaysToExpire = 7 }, _domain);

        Assert.StartsWith($"https://share.{_domain}/l/", link!.FullLink);
        Assert.Equal(file.InternalName, _server.Links.Single().InternalName);
    }

    [Fact]
    public async Task A_plain_text_error_body_comes_back_as_a_refusal_and_blocks_no_domain()
    {
        var share = _server.AddShare(_domain, "Team");
        var file = _server.AddFile(share.Id, share.Id, "a.txt", "hello"u8.ToArray());
        await SignInAsync();
        var gateway = Provider.GetRequiredService<IClientGatewayService>();
        ServerHost.PlainTextError = (_domain, 403, null);
        try
        {
            var link = await gateway.CreatePublicLinkAsync(new CreatePublicLinkDto { ShareId = share.Id, InternalName = file.InternalName, DaysToExpire = 7 }, _domain);
            var user = await gateway.GetUserAsync(UserId, _domain);

            Assert.Empty(link!.FullLink);
            Assert.Null(user.Id);
        }
        finally
        {
            ServerHost.PlainTextError = null;
        }
        Assert.DoesNotContain(_domain, Provider.GetRequiredService<DomainBlocklist>().GetBlockedDomains());
    }

    [Fact]
    public async Task An_unreachable_domain_is_blocked_and_not_called_again()
    {
        await SignInAsync();
        _server.DownDomains.Add(_domain);

        await _mediator.Send(new GetUserQuery());
        var calls = _server.Requests.Count;
        await _mediator.Send(new GetUserQuery());

        Assert.Contains(_domain, Provider.GetRequiredService<DomainBlocklist>().GetBlockedDomains());
        Assert.Equal(calls, _server.Requests.Count);
    }
}
