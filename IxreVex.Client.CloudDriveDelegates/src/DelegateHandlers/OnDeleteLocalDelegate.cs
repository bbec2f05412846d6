/*
 * Handles a local delete of a file or folder inside a share. Checks run in order, and each failing
 * check returns IsSuccess = false before anything is changed. If no local record is found by id or
 * by path, the delete counts as success. After the checks pass, it removes the placeholder, the
 * local record and that record's queued command requests, adjusts share disk usage, queues a
 * delete command with a journal entry for the server, and records a pending session event. The
 * mediator does all the work, and the authentication, lock and config services supply the user,
 * device, permissions and local root folder.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Files;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnDeleteLocalDelegate : IOnDeleteLocalDelegate
{
    private readonly IAuthenticationService _authenticationService;
    private readonly ILockOrUnlockService _lockOrUnlockService;
    private readonly IMediator _mediator;
    private readonly IMapper _mapper;
    private readonly ILogger<OnDeleteLocalDelegate> _logger;
    private readonly IConfigService _configService;

    public OnDeleteLocalDelegate(IMediator mediator
        , IAuthenticationService authenticationService
        , ILogger<OnDeleteLocalDelegate> logger
        , ILockOrUnlockService lockOrUnlockService
        , IConfigService configService
        , IMapper mapper)
    {
        _lockOrUnlockService = lockOrUnlockService;
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _configService = configService;
        _mapper = mapper;
    }

    /// <summary>
    /// virtualFileId is the main lookup key and relativeFilePath is the fallback. The top-level
    /// folder of relativeFilePath names the share. fullPath is used for the disk size, the logs,
    /// the session event and the returned DTO.
    /// </summary>
    public async Task<FileLocalDeleteResultDto> HandleLocalDelete(string virtualFileId, string relativeFilePath, string fullPath)
    {
        _logger.LogInformation("Starting delete delegate for FileId: " + virtualFileId);
        _logger.LogInformation("Starting delete delegate for file or folder: " + fullPath);

        string sharePath = PathUtility.GetTopLevelFolder(relativeFilePath);
        Share share = await _mediator.Send(new GetLocalShareByPathQuery() { Path = sharePath });

        // A path equal to its own top-level folder is the share itself, and deleting a share is
        // refused before any other check.
        if (sharePath == relativeFilePath)
        {
            _logger.LogInformation("Do not have permission to delete a Share with name: " + relativeFilePath);
            return new FileLocalDeleteResultDto { IsSuccess = false };
        }

        // share?.Id covers both a share that was not found and one with an empty id.
        if (string.IsNullOrEmpty(share?.Id))
        {
            _logger.LogError("Share with id not found while deletion: " + share?.Id);
            return new FileLocalDeleteResultDto { IsSuccess = false };
        }

        if (string.IsNullOrWhiteSpace(virtualFileId))
        {
            _logger.LogError("OnDeleteLocalDelegate: Virtual file ID was not provided for share: " + share?.Id);
            return new FileLocalDeleteResultDto { IsSuccess = false };
        }

        // The record is looked up by id first and then by relative path. If neither lookup finds
        // it, there is nothing local to remove, so the delete is reported as successful.
        VirtualFile virtualFile = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFileId });
        if (virtualFile == null)
        {
            virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = relativeFilePath });
            if (virtualFile == null)
            {
                _logger.LogError("OnDeleteLocalDelegate: No virtual file found for id: " + virtualFileId);
                return new FileLocalDeleteResultDto { IsSuccess = true };
            }
        }

        var userId = await _authenticationService.GetUserId();
        // For folders, the query gets the folder id and the current user id. If it reports a
        // locked descendant, the user sees a warning naming the path and nothing is deleted.
        if (!virtualFile.IsFile)
        {
            var isDirectoryHasLockedDescendant = await _mediator.Send(new CheckIsDirectoryHasLockedDescendantQuery 
            {
                ParentId = virtualFile.Id,
                UserId = userId
            });
            if (isDirectoryHasLockedDescendant)
            {
                _logger.LogInformation("Do not have permission to delete folder with locked file(s).FolderId: " + virtualFile.Id);
                _logger.LogInformation("Do not have permission to delete folder with locked file(s).Folder: " + fullPath);
                var warning = new Warning("l_Delete", $"PermissionError\n{relativeFilePath}", true, NotificationSeverity.Normal);
                await _mediator.Send(new ShowNotificationCommand { Notification = warning });
                return new FileLocalDeleteResultDto { IsSuccess = false };
            }
        }

        // An unlocked file, or one locked by the current user, gives true. Only a lock held by
        // someone else gives false: with LockedBy "u2" and userId "u1" the flag is false. This
        // flag and the two association types decide CanDelete.
        bool isLocked = virtualFile.IsLocked ? virtualFile.LockedBy == userId : true;

        var filePermissionsDescribeResponse = _lockOrUnlockService.GetFilePermissions(share.ShareAssociationType, share.Company.AssociationType, isLocked);
        if (!filePermissionsDescribeResponse.CanDelete)
        {
            _logger.LogInformation("Do not have permission to delete a locked file.FileId: " + virtualFile.Id);
            _logger.LogInformation("Do not have permission to delete  " + fullPath);
            return new FileLocalDeleteResultDto { IsSuccess = false };
        }

        // Refresh loads the file's state now, and FileInfo keeps Exists and Length cached. The
        // disk-usage step below therefore sees the file as it was before the placeholder was
        // deleted.
        var info = new FileInfo(fullPath);
        info.Refresh();

        // Only shares of type Normal have a placeholder to delete, and only when the resolved
        // path exists on disk.
        if (share.ShareType == ShareType.Normal)
        {
            //Delete placeholder for share/VirtualFile
            string relativePath = await _mediator.Send(new GetVirtualFilePath
            {
                VirtualFileId = virtualFile.Id
            });

            if (!string.IsNullOrEmpty(relativePath))
            {
                // The placeholder path is rebuilt from the configured local root and the record's
                // stored relative path, not taken from fullPath.
                string filePath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, relativePath);

                if (File.Exists(filePath))
                {
                    await _mediator.Send(new DeletePlaceholderByPathCommand
                    {
                        Path = filePath
                    });
                }
            }
        }

        // The local record and the command requests already queued for this file id are removed
        // before the new delete request is added below.
        await _mediator.Send(new DeletePermanentlyLocalVirtualFileCommand
        {
            Id = virtualFile?.Id,
        });

        await _mediator.Send(new DeleteCommandRequestByLocalVirtualFileIdCommand
        {
            LocalVirtualFileId = virtualFile?.Id
        });
        _logger.LogInformation("Starting permanent deletion from the local database for FileId: " + virtualFile?.Id);
        _logger.LogInformation("Starting permanent deletion from the local for " + fullPath);

        _logger.LogInformation("Successfully deleted FileId: " + virtualFile?.Id + " from the local database");

        // Disk usage is only adjusted when the file existed at capture time. A 2048-byte file
        // publishes FileSize = -2048 and asks for recalculation. The publish is not awaited, so
        // the handler goes on without waiting for subscribers.
        if (info.Exists)
        {
            _ = _mediator.Publish(new ShareDiskUsageUpdatedNotification()
            {
                ShareId = share?.Id,
                FileSize = -info.Length,
                IsNeedRecalculation = true
            });
        }

        // The mapped DTO's Path is replaced with the full local path before it goes into the
        // journal entry and the result.
        var virtualFileDto = _mapper.Map<VirtualFileDto>(virtualFile);
        virtualFileDto.Path = fullPath;

        // The journal entry marks a Delete for this device. It is wrapped in a DeleteFileCommand
        // with the share and queued as a command request instead of being sent directly.
        var clientJournal = new PutClientJournalDto
        {
            RfVirtualFile = virtualFileDto,
            ClientJournalEventType = ClientJournalEventType.Delete,
            DeviceId = _authenticationService.DeviceId
        };

        _logger.LogInformation("Send delete command for " + fullPath);

        await _mediator.Send(new AddCommandRequestCommand
        {
            Request = new DeleteFileCommand
            {
                Share = share,
                Dto = clientJournal
            }
        });

        await _mediator.Send(new CreateLocalSessionEventCommand
        {
            ActionType = ActionType.Delete,
            ActionStatus = ActionStatus.Pending,
            FullPath = fullPath
        });

        // On success the caller gets the mapped DTO of the deleted item.
        return new FileLocalDeleteResultDto
        {
            IsSuccess = true,
            VirtualFile = virtualFileDto
        };
    }
}
