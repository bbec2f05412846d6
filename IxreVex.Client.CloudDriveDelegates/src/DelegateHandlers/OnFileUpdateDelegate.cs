/*
 * Handles a change to a file inside the synced folder. It checks the paths and that the file is on
 * disk, then loads the local virtual file record by relative path and the share that record
 * belongs to. It decides whether the current user may update the file. If not, it rebuilds the
 * placeholder and shows a critical notification. If the update is allowed and the size or write
 * time differs from the record, it queues an upload request marked as an update and logs a pending
 * Update session event. Every lookup and action goes through the mediator.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Files;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers
{
    public class OnFileUpdateDelegate : IOnFileUpdateDelegate
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly ILockOrUnlockService _lockOrUnlockService;
        private readonly IMediator _mediator;
        private readonly ILogger<OnFileUpdateDelegate> _logger;

        public OnFileUpdateDelegate(
            IMediator mediator, IConfigService configService, IVirtualFileRepository virtualFileRepository, ILogger<OnFileUpdateDelegate> logger,
            IAuthenticationService authenticationService, ILockOrUnlockService lockOrUnlockService)
        {
            _lockOrUnlockService = lockOrUnlockService;
            _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task HandleFileUpdating(string fullpath, string relativePath)
        {
            _logger?.LogInformation("Starting file update for path: " + fullpath);
            // Either path being empty ends the call before any lookup, so nothing is queued and no
            // session event is written.
            if(string.IsNullOrEmpty(fullpath) || string.IsNullOrEmpty(relativePath))
            {
                _logger?.LogWarning("File not updated, full path: " + fullpath + ", relative path: " + relativePath);
                return;
            }
            if (!File.Exists(fullpath))
            {
                _logger?.LogError("File not updated: file does not exist on disk, full path: " + fullpath);
                return;
            }
            // The record is found by the path relative to the local root, not by the full disk
            // path; a missing record or one with an empty Id stops the update.
            var virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = relativePath });
            if (string.IsNullOrEmpty(virtualFile?.Id))
            {
                _logger?.LogWarning("Local virtual file not found while updating: " + fullpath);
                return;
            }
            var share = await _mediator.Send(new GetLocalShareByIdQuery{Id = virtualFile.ShareId});

            var userId = await _authenticationService.GetUserId();
            // An unlocked file counts as owned by anyone, while a locked file counts as owned only
            // by its locker. For example, a file locked by user A and edited by user B gives
            // isOwner false.
            var isOwner = virtualFile.IsLocked? virtualFile.LockedBy == userId : true ;
            // The permission depends on the share's association type, the company's association
            // type and ownership together, so an unlocked file can still be refused by the share
            // or company type.
            if (!_lockOrUnlockService.GetFilePermissions(share.ShareAssociationType,share.Company.AssociationType, isOwner).CanUpdateFiles)
            {
                // The placeholder is recreated only when the delete reports success, and the
                // create is not awaited, so the warning and return go ahead without waiting for
                // it.
                if (await _mediator.Send(new DeletePlaceholderCommand { Id = virtualFile.Id }))
                    _ = _mediator.Send(new CreatePlaceholderCommand { VirtualFile = virtualFile });
                
                _logger?.LogWarning("Do not have permission to update a locked file.FileId: " + virtualFile.Id);
                var warningNotification = new FileOperationWarning("l_FileUpdate", "PermissionError", true, NotificationSeverity.Critical);
                await _mediator.Send(new ShowNotificationCommand { Notification = warningNotification });
                return;
            }
            var fileInfo = new FileInfo(fullpath);

            if (fileInfo != null)
            {
                long fileSize = fileInfo.Length;
                // As in the local scan, a file with the recorded size and write time is treated
                // as unchanged; an edit that keeps the length still has a new write time.
                if (virtualFile.EndOfFile == fileInfo.Length && virtualFile.LastWriteTime.Ticks == fileInfo.LastWriteTimeUtc.Ticks)
                {
                    // A match on both values leaves the call here with no upload and no session
                    // event. For example, a recorded EndOfFile of 2048 with a length of 2048 and
                    // equal ticks returns, while equal lengths with different ticks carry on.
                    return;
                }
            }


            // The journal record takes the share id from the record's own Share object and its
            // ParentId, plus the current device id, so the upload stays under the same parent.
            var journalRecord = ClientJournalEventUtility.PrepareDataForUpload(
                           virtualFile.Id,virtualFile.Share.Id, virtualFile.ParentId, _authenticationService.DeviceId, fileInfo,"");
            
            // The upload is queued here rather than run, with the full disk path as the content
            // source and the journal record as its metadata.
            await _mediator.Send(new AddCommandRequestCommand
            {
                Request = new UploadFileCommand
                {
                    FilePath = fullpath,
                    Share = virtualFile.Share,
                    Dto = journalRecord,
                    TempVirtualFileId = string.Empty
                },
                IsUpdate = true
            });

            // The session event is written only after the request has been queued, with Pending
            // status and the full disk path.
            await _mediator.Send(new CreateLocalSessionEventCommand
            {
                ActionType = ActionType.Update,
                FullPath = fullpath,
                ActionStatus = ActionStatus.Pending
            });

            _logger?.LogInformation("File update process completed for path: " + fullpath);
        }
    }
}
