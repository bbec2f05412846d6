using MediatR;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Authorization;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// Polls the account state every 5 minutes (300000 ms) once Start is called, and publishes
/// BlockedNotification when the account is blocked.
/// </summary>
public class CheckAuthorizationSchedulerService : ICheckAuthorizationSchedulerService
{
    private readonly IMediator _mediator;
    private readonly System.Timers.Timer _timer;
    private readonly long _interval = 300000;

    public CheckAuthorizationSchedulerService(IMediator mediator)
    {
        _timer = new System.Timers.Timer(_interval);
        // The async handler runs unobserved, so an exception thrown by the query is caught
        // here and the check runs again on the next tick.
        _timer.Elapsed += async (_, _) => { try { await CheckAuthorization(); } catch (Exception) { } };
        _mediator = mediator;
    }

    public void Start()
    {
        _timer.Start();
    }

    public void Stop()
    {
        _timer.Stop();
    }

    private async Task CheckAuthorization()
    {
        var authizationState = await _mediator.Send(new CheckAuthorizationQuery());
        if (authizationState == AuthenticationState.Blocked)
        {
            await _mediator.Publish(new BlockedNotification());
        }
    }
}
