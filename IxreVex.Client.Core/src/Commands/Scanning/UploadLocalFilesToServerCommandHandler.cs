/*
 * Queues uploads for a batch of local files and folders under the drive's local root. Items are
 * handled shortest path first, so a parent folder in the batch gets its local record before its
 * children look it up. For each item the handler resolves the share from the top-level folder and
 * the parent record from the parent path. If the item has no local record, one is created; an
 * upload request is then queued and a pending create event is logged. Items with empty paths,
 * items missing from disk and items without a share are skipped. A missing parent record stops the
 * whole batch with an exception.
 */
using System.IO;
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models.DTOs.Scanning;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.Scanning;

public class UploadLocalFilesToServerCommandHandler(IMediator mediator,
        IConfigService configService,
        IAuthenticationService authenticationService,
        IMapper mapper,
        ILogger<UploadLocalFilesToServerCommandHandler> logger,
        IVirtualFileRepository virtualFileRepository) : IRequestHandler<UploadLocalFilesToServerCommand>
{
    private readonly IMediator _mediator = mediator;
    private readonly IConfigService _configService = configService;
    private readonly IAuthenticationService _authenticationService = authenticationService;
    private readonly IMapper _mapper = mapper;
    private readonly ILogger<UploadLocalFilesToServerCommandHandler> _logger = logger;
    private readonly IVirtualFileRepository _virtualFileRepository = virtualFileRepository;

    public async Task Handle(UploadLocalFilesToServerCommand request, CancellationToken cancellationToken)
    {
        // sort FilesToUpload list by file path length
        var filesToUpload = request.LocalVirtualFilesForUpload.OrderBy(f => f.FullPath.Length).ToList();

        foreach (var file in filesToUpload)
        {
            var fullPath = file.FullPath;
            // For example, root C:\Drive and C:\Drive\Docs\a.txt give Docs\a.txt.
            var relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, fullPath);

            if (string.IsNullOrEmpty(fullPath) || string.IsNullOrEmpty(relativePath))
            {
                _logger.LogWarning("UploadHandler: Full or relative path is empty: \"" + fullPath + "\"");
                continue;
            }

            // Both files and directories are accepted; a path that is neither is skipped.
            if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
            {
                _logger.LogWarning("UploadHandler: File does not exist: \"" + fullPath + "\"");
                continue;
            }

            // The item counts as directly under its share when the top-level folder and the parent
            // path are equal, ignoring case. In that case the share id serves as the parent id and
            // no parent record is queried.
            var topLevelFolder = PathUtility.GetTopLevelFolder(relativePath);
            var parentPath = PathUtility.GetParentDirectory(fullPath, _configService.CloudDriveContext.LocalRootFolder);
            bool isShareParentDirectory = topLevelFolder.Equals(parentPath,
                StringComparison.OrdinalIgnoreCase);

            var share = await _mediator.Send(new GetLocalShareByPathQuery()
            {
                Path = topLevelFolder
            }, cancellationToken);

            if (string.IsNullOrEmpty(share?.Id))
            {
                _logger.LogWarning("UploadHandler: Share not found. Path: \"" + fullPath + "\"");
                continue;
            }

            var parentVirtualFile = isShareParentDirectory
                ? null
                : await _mediator.Send(new GetLocalVirtualFileByPathQuery()
                    {
                        Path = parentPath
                    },
                    cancellationToken);

            // Unlike the other checks this throws, which ends the loop and leaves the remaining
            // items unprocessed.
            if (!isShareParentDirectory && string.IsNullOrEmpty(parentVirtualFile?.Id))
            {
                _logger.LogWarning("UploadHandler: Parent dir not found in DB. Path: \"" + fullPath + "\"");
                throw new Exception("Parent directory not found in local DB");
            }

            // Items already in the local DB skip record creation and go straight to queuing.
            if (!file.ExistInLocalDB)
            {
                var _fileInfo = new FileInfo(fullPath);

                var parentId = isShareParentDirectory ? share.Id : parentVirtualFile.Id;

                // A new item placed directly in a share with a Read association is deleted from
                // disk instead of uploaded, and a forbidden create event is logged. Deletion
                // errors are only logged, so the event is still recorded.
                if (share.ShareAssociationType == Common.Enums.Shares.ShareAssociationType.Read && parentVirtualFile == null)
                {
                    // Clearing the attributes first removes a read-only flag that would make
                    // File.Delete fail.
                    _fileInfo.Attributes = FileAttributes.Normal;
                    // Delete the file
                    try
                    {
                        if (Directory.Exists(fullPath))
                        {
                            Directory.Delete(fullPath, true);
                        }
                        else if (File.Exists(fullPath))
                        {
                            File.Delete(fullPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, $"UploadHandler: Greška pri brisanju fajla zbog Read share-a. Path: {fullPath}");
                    }

                    await _mediator.Send(new CreateLocalSessionEventCommand
                    {
                        ActionType = Common.Enums.ActionType.Create,
                        ActionStatus = Common.Enums.ActionStatus.Forbidden,
                        FullPath = fullPath
                    }, cancellationToken);
                    continue;
                }


                var isDirectory = Directory.Exists(fullPath);
                // The record gets a fresh 32-character hex id ("N" format) and the current local
                // times; folders get size 0.
                var virtualFile = new Data.Entities.VirtualFile
                {
                    Id = Guid.NewGuid().ToString("N"),
                    ShareId = share.Id,
                    PublicName = _fileInfo.Name.Normalize(),
                    IsFile = !isDirectory,
                    ParentId = parentId,
                    EndOfFile = isDirectory ? 0 : _fileInfo.Length,
                    CreationTime = DateTime.Now,
                    LastAccessTime = DateTime.Now,
                    LastWriteTime = DateTime.Now,
                    Attributes = FileAttributes.Normal,
                    IsLocked = false,
                };

                // If the record is not saved, the item is skipped: no disk usage change is
                // published and no upload is queued.
                if (!await _mediator.Send(new AddLocalVirtualFileCommand { VirtualFile = virtualFile }, cancellationToken))
                {
                    _logger.LogError("UploadHandler: Failed to add virtual file: \"" + fullPath + "\"");
                    continue;
                }

                // izracunavanje promene share.DiskUsage
                await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                {
                    ShareId = share.Id,
                    FileSize = virtualFile.EndOfFile,
                    SizeOnDisk = virtualFile.EndOfFile
                }, cancellationToken);
                
            }

            // A new FileInfo is read here because items from the DB branch never created one.
            var fileInfo = new FileInfo(fullPath);

            // The payload uses the same parent rule as the new record: the share id when directly
            // under the share, otherwise the parent record's id.
            var dto = ClientJournalEventUtility.PrepareDataForUpload(string.Empty, share.Id,
                isShareParentDirectory ? share.Id : parentVirtualFile.Id,
                _authenticationService.DeviceId, fileInfo, "");

            // The upload is queued as a command request rather than sent here, carrying the item's
            // id as TempVirtualFileId.
            await _mediator.Send(new AddCommandRequestCommand
            {
                Request = new UploadFileCommand
                {
                    FilePath = fullPath,
                    Share = share,
                    Dto = dto,
                    TempVirtualFileId = file.Id
                },
                FullPath = fullPath,
                TempVirtualFileId = file.Id
            }, cancellationToken);

            // Only items that reached the queue get a pending event; skipped items leave a warning
            // or a forbidden event instead.
            await _mediator.Send(new CreateLocalSessionEventCommand
            {
                ActionType = Common.Enums.ActionType.Create,
                ActionStatus = Common.Enums.ActionStatus.Pending,
                FullPath = fullPath
            }, cancellationToken);
        }
    }
}
