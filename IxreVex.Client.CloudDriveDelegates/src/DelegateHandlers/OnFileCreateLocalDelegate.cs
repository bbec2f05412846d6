/*
 * Registers a file or folder created locally under the cloud drive root. It finds the owning share
 * from the relative path and the parent record from the parent directory. It returns early when a
 * path is empty, the item is missing on disk, the share is unknown, or a record already exists,
 * and refuses creation for shares with the Read association type. Otherwise it saves a new virtual
 * file record with a generated id and queues an UploadFileCommand carrying that id. It then logs a
 * Pending create event and publishes a disk-usage update if the save succeeded.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Shell;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VirtualFile = IxreVex.Client.Data.Entities.VirtualFile;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnFileCreateLocalDelegate : IOnFileCreateLocalDelegate
{
    #region Fields

    private readonly IMediator _mediator;
    /// <summary>
    /// Provides LocalRootFolder, against which the parent directory of the full path is resolved.
    /// </summary>
    private readonly IConfigService _configService;
    private readonly ILogger<OnFileCreateLocalDelegate> _logger;
    /// <summary>
    /// Supplies the DeviceId placed in the upload payload.
    /// </summary>
    private readonly IAuthenticationService _authenticationService;
    private readonly AutoMapper.IMapper _mapper;

    #endregion

    #region Constructor

    /// <summary>
    /// Only mediator, configService and logger are null-checked; authenticationService and mapper
    /// are stored as given.
    /// </summary>
    public OnFileCreateLocalDelegate(IMediator mediator, IConfigService configService, IVirtualFileRepository virtualFileRepository, ILogger<OnFileCreateLocalDelegate> logger, AutoMapper.IMapper mapper, IAuthenticationService authenticationService)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _configService = configService ?? throw new ArgumentNullException(nameof(configService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _authenticationService = authenticationService;
        _mapper = mapper;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The result's fields tell the caller what happened. They stay at their defaults for skipped
    /// input, IsAlreadyExist is set along with the mapped record, IsForbidden is set for Read
    /// shares, or VirtualFile is set after a successful save. A missing parent record throws
    /// instead of returning.
    /// </summary>
    public async Task<FileLocalCreateResultDto> HandleFileLocalCreating(string fullpath, string relativePath)
    {
        var result = new FileLocalCreateResultDto();
        if (string.IsNullOrEmpty(fullpath) || string.IsNullOrEmpty(relativePath))
        {
            _logger.LogWarning("Delegate_Create: Full or relative path is empty");
            return result;
        }

        // Both checks are needed because the same handler covers files and directories.
        if (!File.Exists(fullpath) && !Directory.Exists(fullpath))
        {
            _logger.LogWarning($"Delegate_Create: File or directory does not exist on disk. Path: \"{fullpath}\"");
            return result;
        }

        var sharePath = PathUtility.GetTopLevelFolder(relativePath);
        var parentPath = PathUtility.GetParentDirectory(fullpath, _configService.CloudDriveContext.LocalRootFolder);
        // The comparison ignores case. When the two paths match, the item sits directly under the
        // share, and the share id becomes its parent id.
        var isShareParentDirectory = string.Equals(sharePath, parentPath, StringComparison.OrdinalIgnoreCase);
        var share = await _mediator.Send(new GetLocalShareByPathQuery() { Path = sharePath });
        if (string.IsNullOrEmpty(share?.Id))
        {
            _logger.LogWarning($"Delegate_Create: Share not found in local DB. Share id: \"{share?.Id}\", path: \"{fullpath}\"");
            return result;
        }

        VirtualFile parentVirtualFile = null;
        // Nested items need a parent record; without one the method throws instead of creating an
        // entry with no parent.
        if (!isShareParentDirectory)
        {
            parentVirtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = parentPath });
            if (string.IsNullOrEmpty(parentVirtualFile?.Id))
            {
                _logger.LogWarning($"Delegate_Create: Parent directory not found in local DB. Share id: \"{share?.Id}\", parent virtual id: \"{parentVirtualFile?.Id}\", path: \"{fullpath}\"");
                throw new Exception("Parent directory not found in local DB");
            }
        }

        // Duplicates are detected by relative path. An existing record is returned mapped, with
        // IsAlreadyExist set, and nothing is queued.
        var virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = relativePath });
        if (virtualFile != null)
        {
            _logger.LogWarning($"Delegate_Create: File already exists in local DB. Virtual file id: \"{virtualFile?.Id}\", path: \"{fullpath}\"");
            result.IsAlreadyExist = true;
            result.VirtualFile = _mapper.Map<VirtualFileDto>(virtualFile);
            return result;
        }

        var fileInfo = new FileInfo(fullpath);

        // parentVirtualFile is non-null whenever isShareParentDirectory is false, because the
        // lookup above either set it or threw.
        var parentId = isShareParentDirectory ? share.Id : parentVirtualFile.Id;
        // Shares with the Read association type refuse local creation: the result is marked
        // forbidden and a failed upload event is logged before returning.
        if (share.ShareAssociationType == ShareAssociationType.Read)
        {
            result.IsForbidden = true;
           
            await _mediator.Send(new CreateLocalSessionEventCommand()
            {
                ActionType = ActionType.Create,
                ActionStatus = ActionStatus.Failed,
                FullPath = fullpath
            });
            // Not awaited: after a three-second sleep on a pool thread, item states are set
            // through CustomStateProvider, by which time this method has already returned.
            _ = Task.Run(() =>
            {
                Thread.Sleep(3000);
                new CustomStateProvider().SetItemStatesAsync(fullpath,false,true,true);
            });


            return result;
        }
        // One local timestamp is shared by the creation, access and write times, so the three
        // agree.
        var dateTime = DateTime.Now;
        // Directories get IsFile false and EndOfFile 0, while files take their on-disk length. The
        // id is a GUID in "N" format, 32 hex digits without hyphens.
        var newVirtualFile = new VirtualFile
        {
            Id = Guid.NewGuid().ToString("N"),
            ShareId = share.Id,
            PublicName = fileInfo.Name,
            IsFile = !Directory.Exists(fullpath),
            ParentId = parentId,
            EndOfFile = Directory.Exists(fullpath) ? 0 : fileInfo.Length,
            CreationTime = dateTime,
            LastAccessTime = dateTime,
            LastWriteTime = dateTime,
            Attributes = System.IO.FileAttributes.Normal,
            IsLocked = false,
        };

        // The save result is checked only after the upload request and the Pending event are
        // queued, so those happen even when the save fails.
        var saveResult = await _mediator.Send(new AddLocalVirtualFileCommand { VirtualFile = newVirtualFile });

        var fileInfo2 = new FileInfo(fullpath);
        var dto = ClientJournalEventUtility.PrepareDataForUpload(
            string.Empty,
            share.Id,
            newVirtualFile.ParentId,
            _authenticationService.DeviceId,
            fileInfo2,
            "");

        // The new record id is passed as TempVirtualFileId in both the wrapper and the command, so
        // both refer to the local record created above.
        await _mediator.Send(new AddCommandRequestCommand()
        {
            FullPath = fullpath,
            TempVirtualFileId = newVirtualFile.Id,
            Request = new UploadFileCommand()
            {
                FilePath = fullpath,
                Share = share,
                Dto = dto,
                TempVirtualFileId = newVirtualFile.Id
            }
        });

        
        await _mediator.Send(new CreateLocalSessionEventCommand()
        {
            ActionType = ActionType.Create,
            ActionStatus = ActionStatus.Pending,
            FullPath = fullpath
        });
        // On success the mapped record is returned and the share's usage refresh is published. On
        // failure, a second create event with Failed status follows the Pending one, and
        // VirtualFile stays null.
        if (saveResult)
        {
            var virtualFileDto = _mapper.Map<VirtualFileDto>(newVirtualFile);
            result.VirtualFile = virtualFileDto;
            await _mediator.Publish(new ShareDiskUsageUpdatedNotification
            {
                ShareId = share?.Id
            });
        }
        else
        {
            await _mediator.Send(new CreateLocalSessionEventCommand()
            {
                ActionType = ActionType.Create,
                ActionStatus = ActionStatus.Failed,
                FullPath = fullpath
            });
            _logger.LogError($"Delegate_Create: Failed adding virtual file to local DB. Virtual File id: \"{newVirtualFile.Id}\", path: \"{fullpath}\"");
        }
        return result;
    }
    #endregion

    #region Private Methods


    #endregion
}
