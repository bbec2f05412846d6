using IxreVex.Client.Core.Controls.Commands.DriveName;
using IxreVex.Client.Core.Controls.Commands.FileMessages;
using IxreVex.Client.Core.Controls.Queries.DriveName;
using IxreVex.Client.Infrastructure.Services;
using IxreVex.Client.WinUI.Services;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Tests.Core;

public class SettingsTests
{
    private readonly IMediator _mediator = TestServices.Mediator;

    [Fact]
    public async Task Settings_changed_on_the_settings_page_are_read_back_and_kept_for_the_next_start()
    {
        Assert.True(await _mediator.Send(new SetDriveNameCommand("Work drive")));
        Assert.True(await _mediator.Send(new SetKeepPeriodCommand("5")));
        Assert.True(await _mediator.Send(new SetFileMessagesDisabledCommand(true)));
        // A blank drive name is refused and the name stays.
        Assert.False(await _mediator.Send(new SetDriveNameCommand(" ")));

        Assert.Equal("Work drive", await _mediator.Send(new GetDriveNameQuery()));
        Assert.Equal("5", await _mediator.Send(new GetKeepPeriodQuery()));
        Assert.True(await _mediator.Send(new GetFileMessagesDisabledQuery()));

        // The next start reads them from the settings file.
        var settingsFile = ActivatorUtilities.CreateInstance<AppSettingsService>(TestServices.Provider);
        var driveName = new DriveNameHandleService(settingsFile);
        var keepPeriod = new KeepPeriodHandleService(settingsFile);
        await driveName.InitializeDriveNameAsync();
        await keepPeriod.InitializeKeepPeriodAsync();
        Assert.Equal(("Work drive", "5"), (driveName.DriveName, keepPeriod.KeepPeriodAsString));
    }
}
