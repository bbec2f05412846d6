/*
 * Records a local rename of a virtual file and queues the matching server work. It finds the share
 * from the top-level folder, then looks up the file by id, then by new path, then by old path, and
 * checks the rename permission. A file flagged as newly created with no queued command request is
 * queued for upload under the new name instead of a rename. Any other file gets its public name
 * updated locally and a rename command queued. Each of these paths logs a pending session event,
 * and null is returned whenever the method stops early.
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
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Queries.CommandRequests;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnRenameLocalDelegate : IOnRenameLocalDelegate
{
    private readonly IAuthenticationService _authenticationService;
    private readonly ILockOrUnlockService _lockOrUnlockService;
    private readonly IMediator _mediator;
    private readonly ILogger<OnRenameLocalDelegate> _logger;
    private readonly IMapper _mapper;

    public OnRenameLocalDelegate(
        IMediator mediator,
        IAuthenticationService authenticationService,
        ILogger<OnRenameLocalDelegate> logger, ILockOrUnlockService lockOrUnlockService, IMapper mapper)
    {
        _lockOrUnlockService = lockOrUnlockService;
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _mapper = mapper;
    }

    /// <summary>
    /// The relative paths drive the share and file lookups, while the full paths go into the queued
    /// commands, the upload data and the session events.
    /// </summary>
    public async Task<VirtualFile> HandleLocalRename(string newFileName, string virtualFileId, string relativeFilePath, string oldFullPath,
        string newFullPath, string oldRelativeFilePath)
    {
        _logger.LogInformation("Starting rename locally for fileId: " + virtualFileId);

        var sharePath = PathUtility.GetTopLevelFolder(relativeFilePath);

        var share = await _mediator.Send(new GetLocalShareByPathQuery { Path = sharePath });
        // The share is checked before the id, so an empty id with a missing share logs only the
        // share error.
        if (string.IsNullOrEmpty(share?.Id))
        {
            _logger.LogError("Share not found while rename, share id: " + share?.Id);
            return null;
        }

        if (string.IsNullOrWhiteSpace(virtualFileId))
        {
            _logger.LogError("Virtual file ID is not provided while renaming file");
            return null;
        }

        // Each lookup runs only if the one before it returned null, trying the id first, then the
        // new relative path, then the old one.
        var virtualFile = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFileId }) ??
                          await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = relativeFilePath }) ??
                          await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = oldRelativeFilePath });

        if (virtualFile == null)
        {
            _logger.LogError("No virtual file found for ID " + virtualFileId + " while renaming file");
            return null;
        }

        // The Normal attribute flag marks a file that is treated as new, and it decides between
        // the upload and the rename path below.
        var isNewCreated = virtualFile.Attributes.HasFlag(FileAttributes.Normal);

        // Upload data is built from the file info of the old full path.
        var info = new FileInfo(oldFullPath);
        var userId = await _authenticationService.GetUserId();
        // An unlocked file counts as editable; a locked one counts as editable only for the user
        // in LockedBy.
        var canEditLocked = virtualFile.IsLocked ? virtualFile.LockedBy == userId : true;
        var permissions = _lockOrUnlockService.GetFilePermissions(share.ShareAssociationType, share.Company.AssociationType, canEditLocked);
        if (!permissions.CanRename)
        {
            _logger.LogInformation($"Do not have permission to rename a locked file.FileId: {virtualFile.Id}");
            return null;
        }
        if (isNewCreated)
        {
            var existingCommandRequest = await _mediator.Send(new GetCommandRequestByLocalVirtualFileIdQuery
            {
                LocalVirtualFileId = virtualFile.LocalVirtualFileId,
                VirtualFileId = virtualFile.Id
            });
            // If a request is already queued for this file, the method falls through to the rename
            // path instead of queueing a second upload.
            if (existingCommandRequest == null)
            {
                var clientJournalDto =
                    ClientJournalEventUtility.PrepareDataForUpload(string.Empty, share.Id, virtualFile.ParentId,
                        _authenticationService.DeviceId, info, newFileName);

                await _mediator.Send(new AddCommandRequestCommand
                {
                    Request = new UploadFileCommand
                    {
                        FilePath = newFullPath, Share = share, Dto = clientJournalDto, TempVirtualFileId = virtualFile.Id
                    },
                    FullPath = newFullPath, TempVirtualFileId = virtualFile.Id
                });

                // The public name is saved after the upload is queued, and the session event uses
                // the new full path with a Create action.
                virtualFile.PublicName = newFileName;
                await _mediator.Send(new UpdateLocalVirtualFileCommand { VirtualFile = virtualFile });
                await _mediator.Send(new CreateLocalSessionEventCommand
                {
                    ActionType = ActionType.Create, ActionStatus = ActionStatus.Pending, FullPath = newFullPath
                });
                return virtualFile;
            }
        }

        _logger.LogInformation("File successfully renamed. Updating local virtual file for FileId: " + virtualFile.Id);
        virtualFile.PublicName = newFileName;
        await _mediator.Send(new UpdateLocalVirtualFileCommand { VirtualFile = virtualFile });
        _logger.LogInformation("Successfully updated local virtual file. FileId: " + virtualFile.Id);

        var rfVirtualFile = _mapper.Map<VirtualFileDto>(virtualFile);
        // The share id falls back to the resolved share when the mapped DTO has none.
        if (string.IsNullOrEmpty(rfVirtualFile.ShareId))
        {
            rfVirtualFile.ShareId = share.Id;
        }

        rfVirtualFile.Path = oldFullPath;
        rfVirtualFile.NewPath = newFullPath;

        var clientJournal = new PutClientJournalDto
        {
            RfVirtualFile = rfVirtualFile,
            ClientJournalEventType = ClientJournalEventType.Rename,
            DeviceId = _authenticationService.DeviceId,
        };

        await _mediator.Send(new AddCommandRequestCommand
        {
            Request = new RenameFileCommand
            {
                Dto = clientJournal,
                Share = share
            },
            FullPath = newFullPath
        });
        // The session event is keyed by the old full path, and its message shows the relative
        // paths, for example "docs/a.txt >>> docs/b.txt".
        await _mediator.Send(new CreateLocalSessionEventCommand
        {
            ActionType = ActionType.Rename, ActionStatus = ActionStatus.Pending, FullPath = oldFullPath,
            CustomMessage = $"{oldRelativeFilePath} >>> {relativeFilePath}"
        });

        return virtualFile;
    }
}
