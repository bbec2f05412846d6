/*
 * Sends a ToggleLocalShareSyncStartedByPathCommand for a path and passes the command's boolean
 * result back to the caller. Any exception is logged and reported as false.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Core.Controls.Commands.Shares;
using IxreVex.Client.Data.Entities;
using System;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.ShellDelegateHandlers;

public class OnShareStartSyncDelegate: IOnShareStartSyncDelegate
{
    private readonly ILogger<OnShareStartSyncDelegate> _logger;
    private readonly IMediator _mediator;

    public OnShareStartSyncDelegate(
        IMediator mediator,
        ILogger<OnShareStartSyncDelegate> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    public async Task<bool> HandleShareStartSync(string relativePath)
    {
        try
        {
            // The relative path is passed unchanged as ShareName; this method does no conversion
            // from path to share name.
            var result = await _mediator.Send(new ToggleLocalShareSyncStartedByPathCommand()
            {
                ShareName = relativePath
            });

            return result;
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to HandleShareStartSync for share - " + relativePath, e.Message);

            // Returning false on an exception makes a failure look the same as a false result from
            // the command itself.
            return false;
        }
    }
}
