using MediatR;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

/// <summary>
/// Turns a sync status change into a create or an update of the matching session log entry.
/// </summary>
public class OnUpsertSessionLogEventDelegate : IOnUpsertSessionLogEventDelegate
{
    private readonly IMediator _mediator;
    private readonly IConfigService _configService;

    public OnUpsertSessionLogEventDelegate(IMediator mediator, IConfigService configService)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _configService = configService;
    }

    public async Task UpsertSessionLogEventDelegate(ActionType actionType, ActionStatus actionStatus, string fullPath, string customMessage = "", bool forceUpdate = false)
    {
        // This relative path is never used below; every command gets the full path.
        var relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, fullPath);

        // the history is stored with the full path

        switch (actionStatus)
        {
            // The statuses that start an entry: Pending, InProgress (a dehydration starts) and
            // Canceled (an upload skipped for an excluded file).
            case ActionStatus.Pending:
            case ActionStatus.InProgress:
            case ActionStatus.Canceled:
                // With forceUpdate set, a starting status rewrites the existing entry and the custom
                // message is dropped.
                if (forceUpdate)
                {
                    await _mediator.Send(
                        new UpdateLocalSessionEventCommand()
                        {
                            ActionType = actionType,
                            ActionStatus = actionStatus,
                            FullPath = fullPath
                        });
                }
                else
                {
                    await _mediator.Send(
                        new CreateLocalSessionEventCommand()
                        {
                            ActionType = actionType,
                            ActionStatus = actionStatus,
                            FullPath = fullPath,
                            CustomMessage = customMessage
                        });
                }
                break;
            // Final statuses always update the existing entry for the path and never
            // create one.
            case ActionStatus.Complete:
            case ActionStatus.Failed:
                await _mediator.Send(
                    new UpdateLocalSessionEventCommand()
                    {
                        ActionType = actionType,
                        ActionStatus = actionStatus,
                        FullPath = fullPath
                    });
                break;
            default:
                // Any status not listed here writes nothing.
                return; // Do nothing for unhandled statuses
        }
    }
}
