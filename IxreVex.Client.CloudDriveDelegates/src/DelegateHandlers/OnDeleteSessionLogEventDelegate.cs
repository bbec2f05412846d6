/*
 * Deletes the local session log event matching an action type, action status and full path,
 * passing the three values unchanged in a single mediator command.
 */
using MediatR;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnDeleteSessionLogEventDelegate : IOnDeleteSessionLogEventDelegate
{
    private readonly IMediator _mediator;

    public OnDeleteSessionLogEventDelegate(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// The command is awaited, but no result is returned to the caller.
    /// </summary>
    public async Task DeleteSessionLogEvent(ActionType actionType, ActionStatus actionStatus, string fullPath)
    {
        await _mediator.Send(new DeleteLocalSessionEventCommand 
        { 
            ActionType = actionType,
            FullPath = fullPath,
            ActionStatus = actionStatus
        });
    }
}
