using IxreVex.Client.Common.Enums;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Queries.SessionEvents;
using MediatR;

namespace IxreVex.Client.Tests.Core;

public class SessionLogTests
{
    private readonly IMediator _mediator = TestServices.Mediator;

    public SessionLogTests() => TestDatabase.Reset();

    [Fact]
    public async Task A_logged_operation_is_updated_in_place_and_read_in_the_current_log()
    {
        var path = Path.Combine(TestServices.DriveFolder, "Team", "a.txt");

        Assert.True(await _mediator.Send(new CreateLocalSessionEventCommand { ActionType = ActionType.Rename, ActionStatus = ActionStatus.Pending, FullPath = path }));
        Assert.True(await _mediator.Send(new UpdateLocalSessionEventCommand { ActionType = ActionType.Rename, ActionStatus = ActionStatus.Complete, FullPath = path }));

        var row = Assert.Single(await _mediator.Send(new GetCurrentSessionEventsQuery { PageNumber = 1, PageSize = 20 }));
        Assert.Equal(ActionStatus.Complete, row.ActionStatus);
        Assert.Equal("a.txt", row.FileName);
        Assert.Equal(Path.Combine("Team", "a.txt"), row.Message);
    }

    [Fact]
    public async Task A_failed_download_is_listed_once_among_the_failed_files()
    {
        var path = Path.Combine(TestServices.DriveFolder, "Team", "b.txt");
        var failed = new CreateLocalSessionEventCommand { ActionType = ActionType.Download, ActionStatus = ActionStatus.Failed, FullPath = path };

        Assert.True(await _mediator.Send(failed));
        // The same failure again is not announced twice.
        Assert.False(await _mediator.Send(failed));

        var row = Assert.Single(await _mediator.Send(new GetSessionEventsByActionStatusAndActionTypesQuery { ActionStatus = ActionStatus.Failed }));
        Assert.Equal(path, row.FilePath);
    }
}
