using IxreVex.Client.Common.Enums;
using IxreVex.Client.Data;
using IxreVex.Client.Data.DataContext;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Repositories;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Tests.Data;

public class RepositoryTests
{
    // The repositories take a new scope per call and resolve IApplicationDbContext from it, as registered for the app.
    private static readonly IServiceScopeFactory Scopes = new ServiceCollection()
        .AddDbContext<IApplicationDbContext, ApplicationDbContext>()
        .BuildServiceProvider().GetRequiredService<IServiceScopeFactory>();

    public RepositoryTests() => TestDatabase.Reset();

    [Fact]
    public async Task Shares_keep_their_company_and_parent_links()
    {
        var shares = new ShareRepository(Scopes);
        await new CompanyRepository(Scopes).UpsertCompany(new Company { Id = "c1", Name = "Acme", AssociationType = AssociationType.Internal });
        // The child comes first in the list: the save must still store its parent before it.
        await shares.AddShares(new List<Share?>
        {
            new() { Id = "child", Name = "Sub", CompanyId = "c1", ParentShareId = "parent" },
            new() { Id = "parent", Name = "Team", CompanyId = "c1" },
        });

        var child = await shares.GetShareById("child");
        Assert.Equal("Acme", child!.Company!.Name);
        Assert.Equal("child", Assert.Single(await shares.GetSharesByParentId("parent")).Id);
        Assert.Equal("parent", (await shares.GetShareByPath("Team"))!.Id);
    }

    [Fact]
    public async Task A_share_whose_company_and_parent_are_not_stored_is_stored_as_the_sync_adds_it()
    {
        var shares = new ShareRepository(Scopes);
        await shares.AddShare(new Share { Id = "s1", Name = "Plans", CompanyId = "unknown", ParentShareId = "not-yet" });

        var stored = (await shares.GetShareById("s1"))!;
        Assert.Equal(("Plans", "unknown", "not-yet"), (stored.Name, stored.CompanyId, stored.ParentShareId));
        Assert.Null(stored.Company);
    }

    [Fact]
    public async Task Virtual_files_are_found_by_path_share_and_parent_and_a_folder_delete_takes_its_subtree()
    {
        var files = new VirtualFileRepository(Scopes);
        await new ShareRepository(Scopes).AddShare(new Share { Id = "s1", Name = "Team" });
        await files.AddVirtualFiles(new List<VirtualFile?>
        {
            new() { Id = "docs", ShareId = "s1", ParentId = "s1", PublicName = "Docs" },
            new() { Id = "a", ShareId = "s1", ParentId = "docs", PublicName = "a.txt", IsFile = true, EndOfFile = 3 },
        });

        var found = await files.GetVirtualFileByPath(@"Team\Docs\a.txt");
        Assert.Equal("a", found!.Id);
        Assert.Equal(2, (await files.GetVirtualFilesByShareId("s1"))!.Count);
        Assert.Equal("a", Assert.Single((await files.GetVirtualFilesByParentId("docs"))!).Id);
        Assert.Equal("Team", (await files.GetVirtualFileById("a"))!.Share!.Name);

        Assert.True(await files.DeletePermanentlyVirtualFileById("docs"));
        Assert.Empty((await files.GetAllFiles())!);
    }

    [Fact]
    public async Task Virtual_file_update_keeps_the_local_state()
    {
        var files = new VirtualFileRepository(Scopes);
        await new ShareRepository(Scopes).AddShare(new Share { Id = "s1", Name = "Team", SyncStarted = true });
        await files.AddVirtualFile(new VirtualFile { Id = "a", ShareId = "s1", ParentId = "s1", PublicName = "a.txt", LocalVirtualFileId = "tmp" });

        await files.UpdateVirtualFile(new VirtualFile { Id = "a", ShareId = "other", ParentId = "s1", PublicName = "b.txt", VersionId = "v2" });

        var stored = (await files.GetVirtualFileById("a"))!;
        Assert.Equal(("b.txt", "v2"), (stored.PublicName, stored.VersionId));
        Assert.Equal(("s1", "tmp", true), (stored.ShareId, stored.LocalVirtualFileId, stored.SyncStarted));
    }

    [Fact]
    public async Task Session_log_keeps_failed_rows_when_cleared_and_an_open_event_is_updated_not_added()
    {
        var events = new SessionEventRepository(Scopes);
        var failed = new SessionEvent { CreationDate = DateTime.Now, ActionType = ActionType.Download, ActionStatus = ActionStatus.Failed, FilePath = @"Team\a.txt", Message = "disk full" };
        await events.AddSessionEvent(failed);
        Assert.True(await events.AddSessionEvent(new SessionEvent { CreationDate = DateTime.Now, ActionType = ActionType.Delete, ActionStatus = ActionStatus.Pending, FilePath = @"Team\b.txt" }));

        var again = new SessionEvent { CreationDate = DateTime.Now, ActionType = ActionType.Delete, ActionStatus = ActionStatus.Failed, FilePath = @"Team\b.txt" };
        Assert.False(await events.AddSessionEvent(again, replaceIncompletedExistingEvent: true));
        Assert.Equal(2, (await events.GetCurrentSessionEventsByActionStatus(ActionStatus.Failed))!.Count);
        Assert.True(await events.CheckIfFailedByMessage("disk full"));

        Assert.False(await events.DeleteAllSessionEvents());
        Assert.Equal(2, (await events.GetCurrentSessionEvents(1, 20, new List<ActionStatus> { ActionStatus.Failed }))!.Count);
    }

    [Fact]
    public async Task The_hub_change_row_and_the_download_count_row_are_each_kept_once()
    {
        var events = new SessionEventRepository(Scopes);
        await events.UpsetSignalRSessionEvent(new SessionEvent { CreationDate = DateTime.Now, ActionType = ActionType.SignalR, Message = "hub 1" });
        await events.UpsetSignalRSessionEvent(new SessionEvent { CreationDate = DateTime.Now, ActionType = ActionType.DownloadTotalCount, Message = "3 files" });
        await events.UpsetSignalRSessionEvent(new SessionEvent { CreationDate = DateTime.Now, ActionType = ActionType.SignalR, Message = "hub 2" });

        var rows = await events.GetCurrentSessionEvents(1, 20, null, new List<ActionType> { ActionType.SignalR, ActionType.DownloadTotalCount });
        Assert.Equal(2, rows!.Count);
        Assert.Equal("hub 2", rows.Single(r => r.ActionType == ActionType.SignalR).Message);
        Assert.Equal("3 files", rows.Single(r => r.ActionType == ActionType.DownloadTotalCount).Message);
    }

    [Fact]
    public async Task Command_requests_come_back_in_order_in_batches_and_keep_their_retry_count()
    {
        var requests = new CommandRequestRepository(Scopes);
        var t = DateTime.UtcNow;
        foreach (var (id, at) in new[] { ("b", t), ("c", t.AddSeconds(1)), ("a", t) })
            await requests.AddCommandRequest(new CommandRequest { Id = id, CommandName = "UploadFileCommand", RequestJson = "{}", CreationDate = at, LocalVirtualFileId = "f" + id });

        var first = await requests.GetNextBatchOrderedByCreationDate(DateTime.MinValue, "", 2);
        Assert.Equal(new[] { "a", "b" }, first.Select(r => r.Id));
        var next = await requests.GetNextBatchOrderedByCreationDate(first[1].CreationDate, first[1].Id, 2);
        Assert.Equal("c", Assert.Single(next).Id);

        next[0].RetryNumber++;
        await requests.UpsertCommandRequest(next[0]);
        Assert.Equal(1, (await requests.GetCommandRequestByLocalVirtualFileId("fc"))!.RetryNumber);

        await requests.DeleteCommandRequests(first);
        Assert.Equal("c", Assert.Single(await requests.GetCommandRequests()).Id);
    }

    [Fact]
    public async Task The_current_user_is_replaced_and_first_run_is_one_settings_row()
    {
        var users = new UserRepository(Scopes);
        var settings = new SettingsRepository(Scopes);
        Assert.Null(await settings.GetSettings());

        await users.ReplaceCurrentUserAsync(new User { Id = "u1", Email = "one@example.org" });
        await users.ReplaceCurrentUserAsync(new User { Id = "u2", Email = "two@example.org", PrimaryCompanyName = "Acme" });
        await settings.UpsertFirstRun(true);
        await settings.UpsertFirstRun(false);

        Assert.Equal("two@example.org", (await users.GetCurrentUserAsync())!.Email);
        Assert.False((await settings.GetSettings())!.FirstRun);
    }

    [Fact]
    public async Task Clearing_the_database_keeps_only_the_settings()
    {
        await new SettingsRepository(Scopes).UpsertFirstRun(false);
        await new UserRepository(Scopes).ReplaceCurrentUserAsync(new User { Id = "u1" });
        await new CompanyRepository(Scopes).UpsertCompany(new Company { Id = "c1" });
        await new ShareRepository(Scopes).AddShare(new Share { Id = "s1", Name = "Team", CompanyId = "c1" });
        await new VirtualFileRepository(Scopes).AddVirtualFile(new VirtualFile { Id = "a", ShareId = "s1", ParentId = "s1", PublicName = "a.txt" });
        await new CommandRequestRepository(Scopes).AddCommandRequest(new CommandRequest { CommandName = "DeleteFileCommand" });

        await new DbRepository(Scopes).ClearDatabaseAsync();

        Assert.Empty(await new ShareRepository(Scopes).GetShares());
        Assert.Empty((await new VirtualFileRepository(Scopes).GetAllFiles())!);
        Assert.Empty(await new CommandRequestRepository(Scopes).GetCommandRequests());
        Assert.Null(await new UserRepository(Scopes).GetCurrentUserAsync());
        Assert.NotNull(await new SettingsRepository(Scopes).GetSettings());
    }

    [Fact]
    public async Task Files_not_in_sync_started_state_include_a_file_without_a_parent()
    {
        var files = new VirtualFileRepository(Scopes);
        await new ShareRepository(Scopes).AddShare(new Share { Id = "s1", Name = "Team" });
        await files.AddVirtualFile(new VirtualFile { Id = "a", ShareId = "s1", ParentId = null, PublicName = "a.txt", IsFile = true });

        Assert.Equal("a", Assert.Single(await files.GetAllFilesNotInSyncStartedState()).Id);
    }

    [Fact]
    public async Task A_file_the_server_lists_under_another_folder_is_moved_there()
    {
        var files = new VirtualFileRepository(Scopes);
        await new ShareRepository(Scopes).AddShare(new Share { Id = "s1", Name = "Team" });
        await files.AddVirtualFiles(new List<VirtualFile?>
        {
            new() { Id = "d1", ShareId = "s1", ParentId = "s1", PublicName = "Docs" },
            new() { Id = "d2", ShareId = "s1", ParentId = "s1", PublicName = "Plans" },
            new() { Id = "a", ShareId = "s1", ParentId = "d1", PublicName = "a.txt", IsFile = true },
        });

        await files.SyncVirtualFilesByParentId(new[] { new VirtualFile { Id = "a", ShareId = "s1", ParentId = "d2", PublicName = "a.txt", IsFile = true } }, "d2");

        Assert.Equal("d2", (await files.GetVirtualFileById("a"))!.ParentId);
    }
}
