/*
 * Handles a local move or rename of a synced file before it takes place on disk. The target share
 * comes from the top-level folder of the new relative path. The new parent id is the share id when
 * the file lands directly in the share folder, and otherwise the id of the parent directory's
 * record. After a permission check, a move within the same share updates the local record and
 * removes any record being replaced. It then publishes a disk usage notification, queues a move
 * request and logs a pending Move session event. Every other outcome returns the result object as
 * it was first created.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Files;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers
{
    public class OnMoveLocalDelegate : IOnMoveLocalDelegate
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly ILockOrUnlockService _lockOrUnlockService;
        private readonly IMediator _mediator;
        private readonly IConfigService _configService;
        private readonly ILogger<OnMoveLocalDelegate> _logger;
        private readonly IMapper _mapper;

        public OnMoveLocalDelegate(IMediator mediator, IConfigService configService, IAuthenticationService authenticationService, ILogger<OnMoveLocalDelegate> logger, ILockOrUnlockService lockOrUnlockService, IMapper mapper)
        {
            _lockOrUnlockService = lockOrUnlockService;
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            _logger = logger;
            _mapper = mapper;
        }

        public async Task<FileLocalMoveResultDto> HandleLocalMove(string virtualFileId, string oldPath, string newPath, string newRelativePathFromNew)
        {
            // This object is what every early exit returns; only the same-share path fills in
            // VirtualFile, IsReplace and VirtualFileForDelete.
            var fileLocalMoveResult = new FileLocalMoveResultDto();
            _logger.LogInformation("Starting move for fileId: " + virtualFileId);

            // The old relative path is used only to build the session event message at the end.
            var oldRelativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, oldPath);
            // Retrieve the share associated with the new path
            var sharePath = PathUtility.GetTopLevelFolder(newRelativePathFromNew); //to get the top most folder from the relative path
            var share = await _mediator.Send(new GetLocalShareByPathQuery { Path = sharePath });
            // The parent is compared with the share folder name, ignoring case. When both are the
            // same text, for example ShareA for a file moved to ShareA\b.txt, the share id becomes
            // the parent id and no folder record is looked up.
            var parentDirectory = PathUtility.GetParentDirectory(newPath, _configService.CloudDriveContext.LocalRootFolder);

            //check if parent directory full path is equal with share path
            //if equal, the file is root folder and parent folder not need to get from file db
            bool isRootFolder = string.Equals(sharePath, parentDirectory, StringComparison.OrdinalIgnoreCase);

            // A new path outside any known share ends the move here without logging.
            if (string.IsNullOrEmpty(share?.Id))
            {
                return fileLocalMoveResult;
            }

            string parentId = string.Empty;

            if (!isRootFolder)
            {
                // The destination folder must already have a local record, because its Id becomes
                // the moved file's new ParentId.
                var parentVirtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = parentDirectory });
                if (string.IsNullOrEmpty(parentVirtualFile?.Id))
                {
                    _logger.LogError("Parent directory not found while file moving, parent virtual file id:" + parentVirtualFile?.Id + ", share id: " + share?.Id);
                    return fileLocalMoveResult;
                }
                parentId = parentVirtualFile?.Id;
            }
            else
            {
                parentId = share.Id;
            }

            if (string.IsNullOrWhiteSpace(virtualFileId))
            {
                _logger.LogError($"Virtual file ID is not provided while moving file");
                return fileLocalMoveResult;
            }

            // Retrieve the virtual file associated with the file ID
            var virtualFile = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFileId });

            if (virtualFile == null)
            {
                _logger.LogError($"No virtual file found for ID {virtualFileId} while moving file");
                return fileLocalMoveResult;
            }
            var userId = await _authenticationService.GetUserId();
            // This is the same lock rule as for updates: only the locker counts as owner of a
            // locked file, and anyone counts as owner of an unlocked one.
            var isOwner = virtualFile.IsLocked? virtualFile.LockedBy == userId : true ;
            // A refused move only logs and returns; unlike the update handler, no notification is
            // shown and the placeholder is left as it is.
            if (!_lockOrUnlockService.GetFilePermissions(share.ShareAssociationType,share.Company.AssociationType, isOwner).CanMove)
            {
                _logger?.LogInformation("Do not have permission to move a locked file.FileId: " + virtualFile.Id);
                return fileLocalMoveResult;
            }
            var oldInfo = new FileInfo(oldPath);
            var newInfo = new FileInfo(newPath);
            // This runs before the move (NOTIFY_RENAME), so a file already at the new path is the
            // target the move replaces.
            var isReplace = File.Exists(newPath);

            // Only moves within the same share are processed. A move into another share falls to
            // the else branch and changes nothing locally.
            if (virtualFile.ShareId == share.Id)
            {
                if (isReplace)
                {
                    // The record already at the destination is found by the new relative path,
                    // then deleted permanently together with its queued command requests. Its DTO
                    // goes back to the caller with IsReplace set.
                    var virtualFileForDelete = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = newRelativePathFromNew });
                    await _mediator.Send(new DeletePermanentlyLocalVirtualFileCommand { Id = virtualFileForDelete?.Id });
                    await _mediator.Send(new DeleteCommandRequestByLocalVirtualFileIdCommand { LocalVirtualFileId = virtualFileForDelete?.Id });
                    var deletedFileDto = _mapper.Map<VirtualFileDto>(virtualFileForDelete);
                    fileLocalMoveResult.IsReplace = isReplace;
                    fileLocalMoveResult.VirtualFileForDelete = deletedFileDto;
                }

                _logger.LogInformation("Virtual file already belongs to the target share. Initiating move command for FileId: " + virtualFile.Id);

                // Update the virtual file with the new share
                var relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, newInfo.Directory?.FullName ?? "");

                _logger.LogInformation("File successfully moved. " +
                               "Updating local virtual file for FileId: " + virtualFile.Id);

                // ShareId already equals share.Id here; the real changes are the new ParentId and
                // the refreshed Share object.
                virtualFile.ShareId = share.Id;
                virtualFile.ParentId = parentId;
                virtualFile.Share = share;

                // The updated record is saved before the disk usage notification and the move
                // request, so both of them see the new parent.
                await _mediator.Send(new UpdateLocalVirtualFileCommand { VirtualFile = virtualFile });
                _logger.LogInformation("Successfully updated local virtual file. FileId: " + virtualFile.Id + ", New ParentId: " + virtualFile.ParentId);

                // Both sizes are sent as 0 because the file stays inside the same share.
                await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                {
                    ShareId = share.Id,
                    FileSize = 0,
                    SizeOnDisk = 0
                });

                var localPathForAdd = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, newPath);
                // The DTO is mapped after the update, so it carries the new ParentId; Path and
                // NewPath are then set to the old and new full disk paths for the journal record.
                var virtualFileDto = _mapper.Map<VirtualFileDto>(virtualFile);
                fileLocalMoveResult.VirtualFile = virtualFileDto;
                virtualFileDto.Path = oldPath;
                virtualFileDto.NewPath = newPath;
                var journalRecord = new PutClientJournalDto()
                {
                    RfVirtualFile = virtualFileDto,
                    ClientJournalEventType = ClientJournalEventType.Move,
                    DeviceId = _authenticationService.DeviceId
                };

                // The move is queued rather than run here, keyed by the new full path, and the
                // journal record holds both paths.
                await _mediator.Send(new AddCommandRequestCommand
                {
                    Request = new MoveFileCommand
                    {
                        Dto = journalRecord,
                        Share = share
                    },
                    FullPath = newPath
                });
                // The event is keyed by the old full path, and its message joins the relative
                // paths, for example ShareA\a.txt >>> ShareA\Docs\a.txt.
                await _mediator.Send(new CreateLocalSessionEventCommand
                {
                    ActionType = ActionType.Move,
                    FullPath = oldPath,
                    ActionStatus = ActionStatus.Pending,
                    CustomMessage = oldRelativePath + " >>> " + newRelativePathFromNew
                });

                return fileLocalMoveResult;
            }
            else
            {
                // Log a message and do nothing if the virtual file does not belong to the share
                _logger.LogInformation("Virtual file does not belong to the target share. Skipping move operation. FileId: " + virtualFile.Id);
                // Nothing is deleted, updated or queued on this branch, and the result keeps its
                // initial values.
                return fileLocalMoveResult;
            }
        }
    }
}
