using IxreVex.Client.Common.Enums;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Queries.SessionEvents;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Tests.Core;

public class SessionLogTests
{
    private readonly IMediator _mediator = TestServices.Mediator;

    public SessionLogTests() => TestDatabase.Reset();

    [Fact]
    public async Task A_logged_operation_is_updated_in_place_and_read_in_the_current_log()
    {
        var path = Path.Combine(TestServices.DriveFolder, "Team", "a.txt");
        // CreateLocalSessionEventCommand asks Windows (shlwapi) for the "New folder" name first, so
        // the row it writes is written here as it writes it.
        await TestServices.Provider.GetRequiredService<ISessionEventRepository>().AddSessionEvent(new SessionEvent
        {
            CreationDate = DateTime.Now, ActionType = ActionType.Rename, ActionStatus = ActionStatus.Pending,
            FilePath = path, FileName = "a.txt", Message = Path.Combine("Team", "a.txt"),
        }, true);

        Assert.True(await _mediator.Send(new UpdateLocalSessionEventCommand { ActionType = ActionType.Rename, ActionStatus = ActionStatus.Complete, FullPath = path }));

        var row = Assert.Single(await _mediator.Send(new GetCurrentSessionEventsQuery { PageNumber = 1, PageSize = 20 }));
        Assert.Equal((ActionStatus.Complete, path), (row.ActionStatus, row.FilePath));
        Assert.Equal(1, await _mediator.Send(new GetCurrentSessionEventsPagesNumberQuery { PageSize = 20 }));
    }

    [Fact]
    public async Task A_failure_older_than_the_session_stays_in_the_failed_files_but_leaves_the_current_log()
    {
        await TestServices.Provider.GetRequiredService<ISessionEventRepository>().AddSessionEvent(new SessionEvent
        {
            CreationDate = DateTime.Now.AddDays(-2), ActionType = ActionType.Delete, ActionStatus = ActionStatus.Failed,
            FilePath = Path.Combine(TestServices.DriveFolder, "Team", "old.txt"),
        });

        Assert.Empty(await _mediator.Send(new GetCurrentSessionEventsQuery { PageNumber = 1, PageSize = 20 }));
        // As the failed-files view asks.
        var failed = await _mediator.Send(new GetCurrentSessionEventsQuery { PageNumber = 1, PageSize = 20, ActionStatuses = [ActionStatus.Failed, ActionStatus.Recovered] });
        Assert.Equal("old.txt", Path.GetFileName(Assert.Single(failed).FilePath));
    }

    [Fact]
    public async Task The_monitor_shows_the_waiting_uploads_and_the_latest_change_from_the_server()
    {
        await TestServices.Provider.GetRequiredService<ISessionEventRepository>().AddSessionEvent(new SessionEvent
        {
            CreationDate = DateTime.Now, ActionType = ActionType.Create, ActionStatus = ActionStatus.Pending,
            FilePath = Path.Combine(TestServices.DriveFolder, "Team", "new.txt"), FileName = "new.txt",
        });
        // Each change the hub reports replaces the one before in the log.
        Assert.True(await _mediator.Send(new UpsertLocalSessionEventSignalRCommand { FullPath = "", FileName = "a.txt", CustomMessage = "Added: a.txt bob@example.test" }));
        Assert.True(await _mediator.Send(new UpsertLocalSessionEventSignalRCommand { FullPath = "", FileName = "b.txt", CustomMessage = "Added: b.txt ann@example.test" }));

        var monitor = await _mediator.Send(new GetSessionLogForMonitorTabQuery());

        Assert.Equal(1, monitor.FilesWaitingForUploadCount);
        Assert.Equal(("Added: b.txt", "ann@example.test"), (monitor.LastIncomingChangeFromSignalRFileName, monitor.LastIncomingChangeFromSignalREmailUser));
    }
}
