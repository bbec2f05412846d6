/*
 * Sends a ToggleLocalVirtualFileSyncStartedByPathCommand for a path and returns the command's
 * boolean result. Any exception is logged and reported as false, in the same way as the share
 * version.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Data.Entities;
using System;
using System.Threading.Tasks;


namespace IxreVex.Client.CloudDriveDelegates.ShellDelegateHandlers;

public class OnVirtualFileStartSyncDelegate: IOnVirtualFileStartSyncDelegate
{
    private readonly ILogger<OnVirtualFileStartSyncDelegate> _logger;
    private readonly IMediator _mediator;

    public OnVirtualFileStartSyncDelegate(
        IMediator mediator,
        ILogger<OnVirtualFileStartSyncDelegate> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    public async Task<bool> HandleVirtualFileStartSync(string relativePath)
    {
        try
        {
            // The relative path goes into the command's Path unchanged; matching it to a virtual
            // file is left to the command's handler.
            var result = await _mediator.Send(new ToggleLocalVirtualFileSyncStartedByPathCommand()
            {
                Path = relativePath
            });

            return result;
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to HandleShareStartSync for virtual file - " + relativePath, e.Message);

            // A thrown exception and a false result from the command both reach the caller as
            // false, so the return value alone cannot separate them.
            return false;
        }
    }
}
