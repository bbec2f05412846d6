/*
 * Runs a queued delete request: it sends DeleteFileCommand with the share and a journal DTO
 * stamped with this device's id. When that succeeds, it removes the local item at the DTO's path.
 * The session log entry records a Delete action with the given status.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MediatR;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveManage;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.ApiClient;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers;

public class DeleteCommandRequestHandler(
    ILogger<DeleteCommandRequestHandler> logger,
    IMediator mediator,
    IAuthenticationService authenticationService,
    IFileOperationsQueueService fileOperationsQueueService) : BaseCommandRequestHandler<DeleteFileCommand>(logger, fileOperationsQueueService)
{
    protected override string GetCommandName() => "DeleteFileCommand";
    
    /// <summary>
    /// The full path is the DTO's current path, because a delete has no new path.
    /// </summary>
    protected override string GetFullpath() => JsonRequest.Dto.RfVirtualFile.Path;
    
    /// <summary>
    /// No placeholder update is requested, since the local item is removed rather than changed.
    /// </summary>
    protected override bool GetShouldUpdatePlaceholder() => false;

    private string FileName => Path.GetFileName(GetFullpath());

    protected override async Task<(bool, ApplicationErrorType)> ExecuteCommand()
    {
        logger.LogInformation($"Execute command {CommandName} with request {JsonRequest}");
        var (success, error) = await mediator.Send(new DeleteFileCommand
        {
            Share = JsonRequest.Share,
            Dto = UpdateClientJournalDtoWithDeviceId(JsonRequest.Dto, authenticationService.DeviceId)
        });
        
        // Local removal follows only a successful remote delete, so a failure leaves the local
        // copy in place.
        if (success)
        {
            var fullPath = GetFullpath();
            // A file is checked first; a folder is deleted recursively together with everything
            // inside it. A path that is neither is left alone.
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
            else if (Directory.Exists(fullPath))
            {
                Directory.Delete(fullPath, true);
            }
        }
        return (success, error);
    }

    protected override async Task UpdateSessionLog(ActionStatus status)
    {
        await mediator.Send(new UpdateLocalSessionEventCommand
        {
            ActionType = ActionType.Delete,
            ActionStatus = status,
            FullPath = FullPath,            
        });
    }
}
