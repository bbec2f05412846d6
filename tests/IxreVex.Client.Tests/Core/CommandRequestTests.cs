using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Queries.CommandRequests;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Tests.Core;

public class CommandRequestTests
{
    private readonly IMediator _mediator = TestServices.Mediator;

    public CommandRequestTests() => TestDatabase.Reset();

    [Fact]
    public async Task A_new_file_is_queued_for_upload_once_and_its_queue_entry_is_removed_with_it()
    {
        var path = Path.Combine(TestServices.DriveFolder, "Team", "new.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "hello");
        var share = new Share { Id = "s1", Name = "Team", Domain = "example.test" };
        var tempId = Guid.NewGuid().ToString("N");
        var queue = new AddCommandRequestCommand
        {
            FullPath = path,
            TempVirtualFileId = tempId,
            Request = new UploadFileCommand
            {
                FilePath = path,
                Share = share,
                Dto = ClientJournalEventUtility.PrepareDataForUpload(string.Empty, share.Id, share.Id, "device", new FileInfo(path)),
                TempVirtualFileId = tempId,
            },
        };

        await _mediator.Send(queue);
        // A second scan of the same new file queues nothing more.
        await _mediator.Send(queue);

        var queued = await _mediator.Send(new GetCommandRequestByLocalVirtualFileIdQuery { LocalVirtualFileId = tempId });
        Assert.Equal("UploadFileCommand", queued!.CommandName);
        Assert.Equal(path, queued.FullPath);
        Assert.Contains("new.txt", queued.RequestJson);
        Assert.True(await _mediator.Send(new HasAnyCommandRequestsQuery { FullPath = path }));
        Assert.Single(await TestServices.Provider.GetRequiredService<ICommandRequestRepository>().GetCommandRequests());

        await _mediator.Send(new DeleteCommandRequestByLocalVirtualFileIdCommand { LocalVirtualFileId = tempId });

        Assert.False(await _mediator.Send(new HasAnyCommandRequestsQuery { FullPath = path }));
    }

    [Fact]
    public async Task A_queued_command_that_fails_is_retried_on_the_next_runs_and_dropped_after_its_retries()
    {
        var repository = TestServices.Provider.GetRequiredService<ICommandRequestRepository>();
        // A payload that reads as nothing fails every replay.
        await repository.AddCommandRequest(new CommandRequest { CommandName = "DeleteFileCommand", RequestJson = "null", CreationDate = DateTime.UtcNow });

        for (var run = 1; run <= 3; run++)
        {
            await _mediator.Send(new ExecCommandRequestCommand());
            Assert.Equal(run, Assert.Single(await repository.GetCommandRequests()).RetryNumber);
        }

        await _mediator.Send(new ExecCommandRequestCommand());

        Assert.Empty(await repository.GetCommandRequests());
    }
}
