using AutoMapper;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.Companies;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.Settings;
using IxreVex.Client.Core.Controls.Commands.Shares;
using IxreVex.Client.Core.Controls.Commands.Users;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Settings;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.Core.Controls.Queries.Users;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Tests.Core;

public class LocalDataTests
{
    private readonly IMediator _mediator = TestServices.Mediator;
    private readonly IMapper _mapper = TestServices.Provider.GetRequiredService<IMapper>();

    public LocalDataTests() => TestDatabase.Reset();

    /// <summary>The server's companies and a share of one, stored as sign-in and the share sync store them.</summary>
    private async Task AddShareFromServer()
    {
        Assert.True(await _mediator.Send(new AddCompaniesLocalCommand { Companies = [new CompanyDto { Id = "c1", Name = "Acme", AssociationType = AssociationType.Internal }] }));
        var shares = _mapper.Map<List<Share>>(new List<ShareDto> { new() { Id = "s1", Name = "Team", CompanyId = "c1", VirtualFileId = "root", ShareTick = 7, Domain = "example.test" } });
        await TestServices.Provider.GetRequiredService<IShareRepository>().AddShares(shares);
    }

    [Fact]
    public async Task Files_from_the_server_are_kept_locally_and_found_by_path_and_id()
    {
        await AddShareFromServer();
        var files = new[]
        {
            new VirtualFileDto { InternalName = "docs", ShareId = "s1", ParrentId = "s1", PublicName = "Docs" },
            new VirtualFileDto { InternalName = "a", ShareId = "s1", ParrentId = "docs", PublicName = "a.txt", IsFile = true, EndOfFile = 3, UploadName = "v1", FileLock = new FileLockDto { IsLocked = true, LockedBy = "u2" } },
        };
        foreach (var file in files)
        {
            Assert.True(await _mediator.Send(new AddLocalVirtualFileCommand { VirtualFile = _mapper.Map<VirtualFile>(file) }));
        }

        var found = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = @"Team\Docs\a.txt" });
        Assert.Equal(("a", "docs", true, "u2", "v1", 3L), (found.Id, found.ParentId, found.IsLocked, found.LockedBy, found.VersionId, found.EndOfFile));
        var byId = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = "a" });
        Assert.Equal("Team", byId.Share!.Name);
        var share = await _mediator.Send(new GetLocalShareByPathQuery { Path = "Team" });
        Assert.Equal(("root", 7L, "Acme"), (share.SharedVirtualFileId, share.Tick, share.Company!.Name));
    }

    [Fact]
    public async Task A_share_renamed_by_the_user_is_renamed_in_the_database_and_on_disk()
    {
        await AddShareFromServer();
        Directory.CreateDirectory(Path.Combine(TestServices.DriveFolder, "Team"));

        await _mediator.Send(new UpdateLocalShareNameCommand { ShareId = "s1", ShareName = "Team 2", OldShareName = "Team" });

        Assert.True(Directory.Exists(Path.Combine(TestServices.DriveFolder, "Team 2")));
        Assert.Equal("s1", (await _mediator.Send(new GetLocalShareByPathQuery { Path = "Team 2" })).Id);
    }

    [Fact]
    public async Task Signing_in_as_another_user_clears_the_drive_folders_and_the_local_database()
    {
        await AddShareFromServer();
        var file = Path.Combine(TestServices.DriveFolder, "Team", "Docs", "a.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "a");
        File.SetAttributes(file, FileAttributes.ReadOnly);

        await _mediator.Send(new ClearDbAndSyncRootCommand());

        Assert.False(Directory.Exists(Path.Combine(TestServices.DriveFolder, "Team")));
        Assert.Empty(await _mediator.Send(new GetLocalSharesQuery()));
    }

    [Fact]
    public async Task The_signed_in_user_is_kept_and_read_back()
    {
        await _mediator.Send(new SaveLocalUserCommand { CurrentUser = new UserDto { Id = "u1", Email = "ann@example.test", FirstName = "Ann", LastName = "Lee", ProfilePicture = "aGk=", PrimaryCompany = new CompanyIdentityDto { Id = "c1", Name = "Acme" } } });

        var user = await _mediator.Send(new GetLocalUserQuery());

        Assert.Equal(("ann@example.test", "Ann", "Acme", true), (user.Email, user.FirstName, user.PrimaryCompany.Name, user.HaveProfilePicture));
    }

    [Fact]
    public async Task The_first_start_is_recorded_and_the_next_start_is_not_a_first_run()
    {
        await _mediator.Send(new SetFirstRunCommand());
        Assert.True((await _mediator.Send(new GetSettingsQuery())).FirstRun);

        await _mediator.Send(new SetFirstRunCommand());
        Assert.False((await _mediator.Send(new GetSettingsQuery())).FirstRun);
    }

    [Fact]
    public async Task A_lookup_without_its_key_is_refused_before_the_database_is_asked()
    {
        // Validation runs outside the error handling, so the sender gets the error, not an empty share.
        await Assert.ThrowsAsync<ValidationException>(() => _mediator.Send(new GetLocalShareByIdQuery { Id = "" }));
    }

    [Fact]
    public async Task The_scan_lists_a_new_local_file_when_a_stored_record_has_no_parent_id()
    {
        var shareName = "Scan" + Guid.NewGuid().ToString("N");
        var path = Path.Combine(TestServices.DriveFolder, shareName, "new.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "hello");
        var share = new Share { Id = "s1", Name = shareName, ShareType = IxreVex.Client.Common.Enums.Shares.ShareType.Normal };
        var handler = new IxreVex.Client.Core.Controls.Queries.Scanning.GetLocalFilesAndFoldersForShareHandler(
            TestServices.Provider.GetRequiredService<IxreVex.Client.CloudDriveLibrary.Interfaces.IConfigService>(),
            Microsoft.Extensions.Logging.Abstractions.NullLogger<IxreVex.Client.Core.Controls.Queries.Scanning.GetLocalFilesAndFoldersForShareHandler>.Instance,
            null!, _mapper, TestServices.Provider.GetRequiredService<IVirtualFileRepository>());

        var found = await handler.Handle(new IxreVex.Client.Core.Controls.Queries.Scanning.GetLocalFilesAndFoldersForShareQuery
        {
            ShareId = "s1", Shares = [share], IsFirstRun = false,
            VirtualFiles = [new VirtualFile { Id = "old", ShareId = "s1", ParentId = null, PublicName = "old.txt", IsFile = true }],
        }, CancellationToken.None);

        Assert.Contains(found, f => f.FullPath == path && !f.ExistInLocalDB);
    }
}
