using System.Reflection;
using System.Text.Json;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Files;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Data.DataContext;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.HubClient.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Tests.Hub;

/// <summary>
/// Envelopes the server pushes, handed to the hub client where the SignalR proxy hands them
/// (its ReciveEnvelope), and handled by the handler the start joined to it.
/// </summary>
public class HubEnvelopeTests
{
    private static string TeamFolder => Path.Combine(TestServices.DriveFolder, "Team");

    public HubEnvelopeTests()
    {
        TestDatabase.Reset();
        HubTestData.SeedTeamShare();
        if (Directory.Exists(TeamFolder)) Directory.Delete(TeamFolder, true);
        Directory.CreateDirectory(TeamFolder);
    }

    [Fact]
    public async Task A_file_added_by_someone_else_is_stored_locally()
    {
        Receive(ClientJournalEventType.Create, new VirtualFileDto { InternalName = "f1", ShareId = "s1", ParrentId = "s1", PublicName = "a.txt", IsFile = true, EndOfFile = 5, UploadName = "v1" });

        var file = await HubTestData.WaitForFile("f1", f => f != null);
        Assert.Equal(("a.txt", "s1", "s1", "v1"), (file.PublicName, file.ShareId, file.ParentId, file.VersionId));
    }

    [Fact]
    public async Task A_file_renamed_by_someone_else_is_renamed_on_disk_and_locally()
    {
        HubTestData.SeedFile("f1", "s1", "a.txt");
        File.WriteAllText(Path.Combine(TeamFolder, "a.txt"), "x");

        Receive(ClientJournalEventType.Rename, HubTestData.Dto("f1", "s1", "b.txt"));

        await HubTestData.WaitForFile("f1", f => f.PublicName == "b.txt");
        Assert.True(File.Exists(Path.Combine(TeamFolder, "b.txt")));
    }

    [Fact]
    public async Task A_file_moved_by_someone_else_is_moved_on_disk_and_locally()
    {
        HubTestData.SeedFile("d1", "s1", "Docs", isFile: false);
        HubTestData.SeedFile("f1", "s1", "a.txt");
        Directory.CreateDirectory(Path.Combine(TeamFolder, "Docs"));
        File.WriteAllText(Path.Combine(TeamFolder, "a.txt"), "x");

        Receive(ClientJournalEventType.Move, HubTestData.Dto("f1", "d1", "a.txt"));

        await HubTestData.WaitForFile("f1", f => f.ParentId == "d1");
        await HubTestData.WaitFor(() => File.Exists(Path.Combine(TeamFolder, "Docs", "a.txt")));
    }

    [Fact]
    public async Task A_file_deleted_by_someone_else_is_deleted_on_disk_and_locally()
    {
        HubTestData.SeedFile("f1", "s1", "a.txt");
        File.WriteAllText(Path.Combine(TeamFolder, "a.txt"), "x");

        Receive(ClientJournalEventType.Delete, HubTestData.Dto("f1", "s1", "a.txt"));

        await HubTestData.WaitForFile("f1", f => f == null);
        Assert.False(File.Exists(Path.Combine(TeamFolder, "a.txt")));
    }

    [Fact]
    public async Task A_file_locked_and_unlocked_by_someone_else_is_locked_and_unlocked_locally()
    {
        HubTestData.SeedFile("f1", "s1", "a.txt");

        Receive(ClientJournalEventType.LockFile, HubTestData.Dto("f1", "s1", "a.txt", new FileLockDto { IsLocked = true, LockedBy = "bob" }));
        await HubTestData.WaitForFile("f1", f => f.IsLocked);

        Receive(ClientJournalEventType.UnlockFile, HubTestData.Dto("f1", "s1", "a.txt", new FileLockDto { IsLocked = false }));
        await HubTestData.WaitForFile("f1", f => !f.IsLocked);
    }

    [Fact]
    public async Task A_new_version_uploaded_by_someone_else_replaces_the_local_record()
    {
        HubTestData.SeedFile("f1", "s1", "a.txt");
        var dto = HubTestData.Dto("f1", "s1", "a.txt");
        dto.UploadName = "v2";
        dto.EndOfFile = 9;

        Receive(ClientJournalEventType.Update, dto);

        var file = await HubTestData.WaitForFile("f1", f => f.VersionId == "v2");
        Assert.Equal(9, file.EndOfFile);
    }

    /// <summary>What the SignalR proxy calls for each "ReciveEnvelope" the server sends.</summary>
    private static void Receive(ClientJournalEventType type, VirtualFileDto file)
    {
        var envelope = new Envelope
        {
            MessageType = MessageType.BroadCast,
            RnaReciver = "s1",
            Message = JsonSerializer.Serialize(new ClientJournalEventDto
            {
                ClientJournalEventType = type, DeviceId = "another-device", UserOrigin = "bob", RfVirtualFile = file,
            }),
        };
        var hubClient = TestServices.Provider.GetRequiredService<IHubClient>();
        hubClient.GetType().GetMethod("ReciveEnvelope", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(hubClient, [envelope]);
    }
}

/// <summary>A share "Team" (id s1, writable) with its files, as the sync stores them.</summary>
public static class HubTestData
{
    public static void SeedTeamShare()
    {
        using var db = new ApplicationDbContext(new DbContextOptions<ApplicationDbContext>());
        db.Companies.Add(new Company { Id = "c1", Name = "Company", AssociationType = AssociationType.Internal });
        db.Shares.Add(new Share
        {
            Id = "s1", Name = "Team", Domain = "example.test", CompanyId = "c1",
            ShareType = ShareType.Normal, ShareAssociationType = ShareAssociationType.Write,
        });
        db.SaveChanges();
    }

    public static void SeedFile(string id, string parentId, string name, bool isFile = true)
    {
        using var db = new ApplicationDbContext(new DbContextOptions<ApplicationDbContext>());
        db.VirtualFiles.Add(new VirtualFile
        {
            Id = id, ShareId = "s1", ParentId = parentId, PublicName = name, IsFile = isFile, EndOfFile = isFile ? 1 : 0,
            VersionId = "v1", Attributes = FileAttributes.Archive,
        });
        db.SaveChanges();
    }

    public static VirtualFileDto Dto(string id, string parentId, string name, FileLockDto? fileLock = null) => new()
    {
        InternalName = id, ShareId = "s1", ParrentId = parentId, PublicName = name, IsFile = true, EndOfFile = 1,
        UploadName = "v1", FileLock = fileLock, Attributes = FileAttributes.Archive,
    };

    public static async Task<VirtualFile?> WaitForFile(string id, Func<VirtualFile?, bool> condition)
    {
        VirtualFile? file = null;
        await WaitFor(() =>
        {
            using var db = new ApplicationDbContext(new DbContextOptions<ApplicationDbContext>());
            file = db.VirtualFiles.AsNoTracking().FirstOrDefault(v => v.Id == id);
            return condition(file);
        });
        return file;
    }

    /// <summary>The handler runs each envelope on the thread pool; this waits for its effect.</summary>
    public static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(50);
        }
        Assert.True(condition());
    }
}
