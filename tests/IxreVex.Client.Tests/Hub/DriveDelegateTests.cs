using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Core.Controls.Queries.SessionEvents;
using IxreVex.Client.Data.DataContext;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Tests.Hub;

/// <summary>
/// What the drive's callbacks call on a local change: the delegates the start mapped
/// (InitializeDelegateMapperService) into IExternalDelegatesService.
/// </summary>
public class DriveDelegateTests
{
    private static string TeamFolder => Path.Combine(TestServices.DriveFolder, "Team");
    private static ExternalDelegates Delegates => TestServices.Provider.GetRequiredService<IExternalDelegatesService>().ExternalDelegates;

    public DriveDelegateTests()
    {
        TestDatabase.Reset();
        HubTestData.SeedTeamShare();
        if (Directory.Exists(TeamFolder)) Directory.Delete(TeamFolder, true);
        Directory.CreateDirectory(TeamFolder);
    }

    [Fact]
    public void The_start_maps_every_delegate_the_drive_calls()
    {
        var unset = typeof(ExternalDelegates).GetProperties().Where(p => p.GetValue(Delegates) == null).Select(p => p.Name);

        Assert.Empty(unset);
    }

    [Fact]
    public async Task A_local_rename_is_stored_and_queued_for_the_server()
    {
        HubTestData.SeedFile("f1", "s1", "a.txt");
        var newPath = Path.Combine(TeamFolder, "b.txt");

        var file = await Delegates.OnRenameLocalDelegate("b.txt", "f1", Path.Combine("Team", "b.txt"), Path.Combine(TeamFolder, "a.txt"), newPath, Path.Combine("Team", "a.txt"));

        Assert.Equal("b.txt", file.PublicName);
        Assert.Equal("b.txt", (await HubTestData.WaitForFile("f1", _ => true))!.PublicName);
        Assert.Equal(("RenameFileCommand", newPath), await QueuedCommand());
    }

    [Fact]
    public async Task A_local_move_is_stored_and_queued_for_the_server()
    {
        HubTestData.SeedFile("d1", "s1", "Docs", isFile: false);
        HubTestData.SeedFile("f1", "d1", "a.txt");
        var oldPath = Path.Combine(TeamFolder, "Docs", "a.txt");
        var newPath = Path.Combine(TeamFolder, "a.txt");
        // Windows asks before it moves (NOTIFY_RENAME), so the file is still at its old path.
        Directory.CreateDirectory(Path.Combine(TeamFolder, "Docs"));
        File.WriteAllText(oldPath, "x");

        var result = await Delegates.OnMoveLocalDelegate("f1", oldPath, newPath, Path.Combine("Team", "a.txt"));

        Assert.NotNull(result.VirtualFile);
        Assert.Equal("s1", (await HubTestData.WaitForFile("f1", _ => true))!.ParentId);
        Assert.Equal(("MoveFileCommand", newPath), await QueuedCommand());
    }

    [Fact]
    public async Task A_local_new_file_is_stored_and_queued_for_upload()
    {
        var path = Path.Combine(TeamFolder, "new.txt");
        File.WriteAllText(path, "hello");

        var result = await Delegates.OnFileCreateLocalDelegate(path, Path.Combine("Team", "new.txt"));

        var request = Assert.Single(await TestServices.Provider.GetRequiredService<ICommandRequestRepository>().GetCommandRequests());
        Assert.Equal(("UploadFileCommand", path), (request.CommandName, request.FullPath));
        var file = await HubTestData.WaitForFile(request.LocalVirtualFileId, f => f != null);
        Assert.Equal(("new.txt", "s1", 5L), (file!.PublicName, file.ParentId, file.EndOfFile));
        Assert.Equal(file.Id, result.VirtualFile.InternalName);
    }

    [Fact]
    public async Task A_local_delete_removes_the_file_locally_and_is_queued_for_the_server()
    {
        HubTestData.SeedFile("f1", "s1", "a.txt");
        var path = Path.Combine(TeamFolder, "a.txt");
        File.WriteAllText(path, "x");

        var result = await Delegates.OnDeleteLocalDelegate("f1", Path.Combine("Team", "a.txt"), path);

        Assert.True(result.IsSuccess);
        Assert.Null(await HubTestData.WaitForFile("f1", _ => true));
        Assert.Equal("DeleteFileCommand", (await QueuedCommand()).Name);
    }

    [Fact]
    public async Task A_local_edit_is_queued_for_upload()
    {
        HubTestData.SeedFile("f1", "s1", "a.txt");
        var path = Path.Combine(TeamFolder, "a.txt");
        File.WriteAllText(path, "edited");

        // The repository reads relative paths with Windows separators, as the drive gives them.
        await Delegates.OnFileUpdateDelegate(path, "Team\\a.txt");

        var request = Assert.Single(await TestServices.Provider.GetRequiredService<ICommandRequestRepository>().GetCommandRequests());
        Assert.Equal("UploadFileCommand", request.CommandName);
        Assert.Contains(Path.GetFileName(path), request.RequestJson);
    }

    [Fact]
    public async Task A_local_edit_that_keeps_the_length_is_queued_for_upload()
    {
        HubTestData.SeedFile("f1", "s1", "a.txt");
        var path = Path.Combine(TeamFolder, "a.txt");
        File.WriteAllText(path, "y"); // the stored file is one byte long too

        await Delegates.OnFileUpdateDelegate(path, "Team\\a.txt");

        Assert.Equal("UploadFileCommand", Assert.Single(await TestServices.Provider.GetRequiredService<ICommandRequestRepository>().GetCommandRequests()).CommandName);
    }

    [Fact]
    public async Task A_session_log_status_the_drive_sends_updates_its_entry()
    {
        var path = Path.Combine(TeamFolder, "a.txt");
        await TestServices.Provider.GetRequiredService<ISessionEventRepository>().AddSessionEvent(new SessionEvent
        {
            CreationDate = DateTime.Now, ActionType = ActionType.ClearLocalCache, ActionStatus = ActionStatus.InProgress,
            FilePath = path, FileName = "a.txt", Message = Path.Combine("Team", "a.txt"),
        }, true);

        // The drive calls it with three arguments (and with five when it creates).
        await Delegates.OnUpsertSessionLogEventDelegate(ActionType.ClearLocalCache, ActionStatus.Complete, path);

        var row = Assert.Single(await TestServices.Mediator.Send(new GetCurrentSessionEventsQuery { PageNumber = 1, PageSize = 20 }));
        Assert.Equal(ActionStatus.Complete, row.ActionStatus);
    }

    private static async Task<(string Name, string Path)> QueuedCommand()
    {
        var request = Assert.Single(await TestServices.Provider.GetRequiredService<ICommandRequestRepository>().GetCommandRequests());
        return (request.CommandName, request.FullPath);
    }
}
