/*
 * Uploads a local file or folder to a share. It first corrects the request's parent id against the
 * local virtual-file store, then sends the metadata through the file cache service and turns the
 * response code into an application error or continues. For folders, the server's record replaces
 * the temporary local record. For files with content, the bytes go to the URL returned with the
 * metadata, and the resulting record replaces or updates the local one. Afterwards the temporary
 * placeholder is deleted, and a path not in precomposed Unicode form is renamed and its
 * placeholder recreated. Finally the pending command request is removed and the share flagged for
 * a scan. Most failures return as a (null, error) tuple.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    /// <summary>
    /// Handles the query to upload file metadata.
    /// </summary>
    public class UploadFileCommandHandler : IRequestHandler<UploadFileCommand, (VirtualFileDto? virtualFile, ApplicationErrorType? applicationError)>
    {
        /// <summary>
        /// All fields are readonly services set once in the constructor; Handle keeps its per-call
        /// state in locals and in the request object, which it mutates.
        /// </summary>
        private readonly IFileCacheService _fileCacheService;
        private readonly IInternetConnectionMonitorService _internetConnectionMonitorService;
        private readonly ILogger<UploadFileCommandHandler> _logger;
        private readonly IMapper _mapper;
        private readonly ICommandRequestRepository _commandRequestRepository;
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly IShareRepository _shareRepository;
        private readonly IMediator _mediator;
        private readonly IConfigService _configService;

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadFileCommandHandler" /> class.
        /// </summary>
        /// <param name="fileCacheService">The service for file caching operations.</param>
        /// <param name="internetConnectionMonitorService">The service for monitoring internet connection status.</param>
        /// <param name="logger">The logger for logging information about the upload process.</param>
        /// <param name="mapper">The mapper for converting between different object types.</param>
        /// <param name="commandRequestRepository">Repository for handling command requests.</param>
        /// <param name="virtualFileRepository">Repository for handling virtual files.</param>
        /// <param name="shareRepository">Repository for handling share.</param>
        /// <param name="mediator">The mediator.</param>
        /// <param name="configService">The configuration service.</param>
        public UploadFileCommandHandler(
            IFileCacheService fileCacheService,
            IInternetConnectionMonitorService internetConnectionMonitorService,
            ILogger<UploadFileCommandHandler> logger,
            IMapper mapper,
            ICommandRequestRepository commandRequestRepository,
            IVirtualFileRepository virtualFileRepository,
            IShareRepository shareRepository,
            IMediator mediator,
            IConfigService configService)
        {
            _fileCacheService = fileCacheService;
            _internetConnectionMonitorService = internetConnectionMonitorService;
            _logger = logger;
            _mapper = mapper;
            _commandRequestRepository = commandRequestRepository;
            _virtualFileRepository = virtualFileRepository;
            _shareRepository = shareRepository;
            _mediator = mediator;
            _configService = configService;
        }

        /// <summary>
        /// Handles the query to upload file asynchronously and returns the virtual file along with any error encountered during the process.
        /// </summary>
        /// <param name="request">The request containing parameters to the upload operation.</param>
        /// <param name="cancellationToken">A cancellation token to propagate notification that operations should be canceled.</param>
        /// <returns>A task that represents the asynchronous operation, containing a tuple with the result of the upload operation and any error encountered.</returns>
        public async Task<(VirtualFileDto? virtualFile, ApplicationErrorType? applicationError)> Handle(UploadFileCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Command_Upload: Upload process started. Domain: \"{Domain}\", share: \"{ShareName}\", path: \"{FilePath}\"", request.Share.Domain, request.Share.Name, request.FilePath);

            // Despite its name, oldFilePath holds the parent id the request was built with. When
            // that id is stale it is rewritten in place, so the metadata sent later carries the
            // corrected ParrentId.
            var oldFilePath = request.Dto.RfVirtualFile.ParrentId;
            VirtualFile? parentVirtualFile = null;
            // The temporary record is looked up only when the request carries a TempVirtualFileId;
            // an empty id leaves parentVirtualFile null and skips the first correction below.
            if (!string.IsNullOrEmpty(request.TempVirtualFileId))
            {
                parentVirtualFile = await _virtualFileRepository.GetVirtualFileById(request.TempVirtualFileId);
            }

            if (!string.IsNullOrEmpty(oldFilePath))
            {
                // parentVirtualFile is the temporary record of the item itself. When its ParentId
                // differs from the request's, the stored value wins: request parent "A", record
                // parent "B" gives ParrentId "B" and no further lookups.
                if (parentVirtualFile is not null && oldFilePath != parentVirtualFile.ParentId)
                {
                    request.Dto.RfVirtualFile.ParrentId = parentVirtualFile.ParentId;
                }
                else if ((await _virtualFileRepository.GetVirtualFileById(oldFilePath)) == null)
                {
                    //If we can't find it with the parent Id, try to find with the localId
                    if ((await _virtualFileRepository.GetVirtualFileByLocalVirtualFileId(oldFilePath)) is VirtualFile actualParrentVirtualFile)
                    {
                        // A record whose LocalVirtualFileId equals the old id is the same parent
                        // stored under its current Id, so that Id replaces the old one.
                        request.Dto.RfVirtualFile.ParrentId = actualParrentVirtualFile.Id;
                    }
                    else
                    {
                        //Try to get the parent locally (by path)
                        var parentDirectory = PathUtility.GetParentDirectory(request.FilePath, _configService.CloudDriveContext.LocalRootFolder);
                        // relativeRootFolder is the first segment of the path relative to the
                        // cloud drive context, used to tell whether the item sits directly in a
                        // share's top folder.
                        var relativeRootFolder = PathUtility.GetTopLevelFolder(PathHelper.GetRelativePath(_configService.CloudDriveContext, request.FilePath));

                        // The comparison ignores case, so "Docs" and "docs" count as the same
                        // top-level folder.
                        var isShareRootElement = string.Equals(relativeRootFolder, parentDirectory, StringComparison.OrdinalIgnoreCase);
                        var parent = isShareRootElement
                            ? null
                            : await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = parentDirectory });

                        // A share-root item takes the share id as its parent; any other item takes
                        // the Id of the local record found at parentDirectory.
                        var newParrentId = isShareRootElement
                            ? request.Dto.RfVirtualFile.ShareId
                            : parent!.Id;

                        request.Dto.RfVirtualFile.ParrentId = newParrentId;
                    }
                }
            }

            // An existing stored command request for the temporary id is reused, so later deletes
            // and upserts act on that stored row; otherwise a new one is mapped from the request.
            var commandRequest = await _commandRequestRepository.GetCommandRequestByLocalVirtualFileId(request.TempVirtualFileId);
            commandRequest ??= _mapper.Map<CommandRequest>(request);
            commandRequest!.LocalVirtualFileId = request.TempVirtualFileId;

            // Offline, the handler returns before any network call and leaves the stored command
            // request in place.
            if (!_internetConnectionMonitorService.IsConnected)
            {
                return (null, new NoInternetConnectionError());
            }

            var file = new FileInfo(request.FilePath);
            // A path that is not an existing file, such as a folder or a removed file, yields
            // length 0, since FileInfo.Length would throw for it.
            var length = (System.IO.File.Exists(request.FilePath)) ? file.Length : 0;

            // This only logs. It triggers when the request claimed content but the local file is
            // empty and the path contains the substring "txt" anywhere; nothing is aborted.
            if (length == 0 && (request.Dto.RfVirtualFile.EndOfFile > 0 && request.FilePath.Contains("txt")))
            {
                _logger.LogCritical("Command_Upload: File has 0 size, but in request has {EndOfFile} Path: \"{FilePath}\"", request.Dto.RfVirtualFile.EndOfFile, request.FilePath);
            }

            // The local size always overrides the request's size. This value later decides between
            // a content upload (greater than 0) and a metadata-only completion.
            request.Dto.RfVirtualFile.EndOfFile = length;

            // The response carries a status code, an optional upload Url, a Message and the
            // server's ClientJournalEvent, all read below.
            var journalResponse = await _fileCacheService.UploadFileMetadata(request.Dto, request.Share.Domain);

            // A null response is logged as a blocked domain and reported as server unavailable;
            // the command request stays stored.
            if(journalResponse is null)
            {
                _logger.LogError("Command_Upload: Upload process failed. Domain '{Domain}' is currently blocked. Skipping request. Path: \"{FilePath}\"", request.Share.Domain, request.FilePath);
                return (null, new ServerUnavailableError());
            }

            // The storage, access, lock and duplicate-journal branches delete the stored command
            // request before returning; the ParentNotFound branch leaves it stored.
            if(journalResponse?.Code == FileResponseCode.StorageLimitExceeded)
            {
                _logger.LogError("Command_Upload: Upload process failed. The company storage limit or share limit has been reached. Path: \"{FilePath}\"", request?.FilePath);
                await _commandRequestRepository.DeleteCommandRequest(commandRequest);

                // The exact message text decides between a company and a share limit; any other
                // text falls back to StorageLimitExceededError.
                if (journalResponse.Message == "Company has reached its maximum limit of storage.")
                {
                    return (null, new StorageLimitExceededError());
                }
                else if (journalResponse.Message == "Share has reached its maximum limit of storage.")
                {
                    return (null, new ShareLimitExceededError());
                }
                else
                {
                    return (null, new StorageLimitExceededError());
                }
            }

            if (journalResponse?.Code == FileResponseCode.DeniedAccess)
            {
                _logger.LogError("Command_Upload: Upload process failed. Access denied. Path: \"{FilePath}\"", request?.FilePath);
                await _commandRequestRepository.DeleteCommandRequest(commandRequest);
                return (null, new DeniedAccessError());
            }

            if (journalResponse?.Code == FileResponseCode.FileIsLocked)
            {
                _logger.LogError("Command_Upload: Upload process failed. File is locked. Path: \"{FilePath}\"", request?.FilePath);
                await _commandRequestRepository.DeleteCommandRequest(commandRequest);

                // The local record named by InternalName is marked locked only if it exists and is
                // not already locked.
                if (!string.IsNullOrEmpty(request.Dto.RfVirtualFile.InternalName) &&
                    await _virtualFileRepository.GetVirtualFileById(request.Dto.RfVirtualFile.InternalName, false) is VirtualFile virtualFile &&
                    virtualFile.IsLocked == false)
                {
                    await _virtualFileRepository.LockOrUnlockVirtualFile(virtualFile.Id, true);
                }

                // The user is shown a FileOperationWarning through the mediator before the error
                // is returned.
                FileOperationWarning notification = new("l_FileUpdate", "l_LockFile", "Error", true, NotificationSeverity.Normal);
                await _mediator.Send(new ShowNotificationCommand() { Notification = notification });
                return (null, new FileLockedError());
            }

            if (journalResponse?.Code == FileResponseCode.JournalAlreadyExists)
            {
                await _commandRequestRepository.DeleteCommandRequest(commandRequest);
                return (null, new JournalAlreadyExistsError());
            }

            if (journalResponse?.Code == FileResponseCode.ParentNotFound)
            {
                // No cleanup happens here, unlike the other error codes.
                _logger.LogError("Command_Upload: Upload process failed. No parent found yet. Path: \"{FilePath}\"", request.FilePath);
                return (null, new NoParentFoundError());
            }

            // Both locals start null. error is set only in the null-DTO branch, and the catch
            // block returns it unchanged unless the connection is down.
            VirtualFileDto? virtualFileDto = null;
            ApplicationErrorType? error = null;

            try
            {
                // Folders have no content to upload. If the response holds a server record, it
                // replaces the temporary local record, and the stored request is rewritten with
                // the server id.
                if (Directory.Exists(request.FilePath))
                {
                    VirtualFile? returnedVirtualFile = null;
                    if (journalResponse?.ClientJournalEvent?.RfVirtualFile != null)
                    {
                        returnedVirtualFile = _mapper.Map<VirtualFile>(journalResponse?.ClientJournalEvent?.RfVirtualFile);
                        await UpdateVirtualFilesWithIdFromServer(request, returnedVirtualFile);

                        //Set te InternalName property to the actual VirtualFile Id for the Create Request
                        request.Dto.RfVirtualFile.InternalName = returnedVirtualFile.Id;
                        // Re-mapping the mutated request refreshes only RequestJson on the stored
                        // command request, which keeps its identity, before the upsert.
                        var mappedCommandRequest = _mapper.Map<CommandRequest>(request);
                        commandRequest.RequestJson = mappedCommandRequest.RequestJson;
                        await _commandRequestRepository.UpsertCommandRequest(commandRequest);

                        if (!string.IsNullOrEmpty(request.TempVirtualFileId))
                        {
                            // If the mediator reports that the temporary placeholder was not
                            // deleted, the placeholder at the path is given the server id instead
                            // and reloaded.
                            var deletePlaceholderResult = await _mediator.Send(new DeletePlaceholderCommand { Id = request.TempVirtualFileId });

                            if (!deletePlaceholderResult)
                            {
                                using var existingPlaceholder = new IxreVex.Client.CloudDriveLibrary.Helpers.ExtendedPlaceholderState(request.FilePath);
                                existingPlaceholder.UpdatePlaceholderIdentity(returnedVirtualFile.Id, _logger);
                                existingPlaceholder.Reload();
                            }
                        }
                    }
                    else
                    {
                        // With no server record, only the temporary local row is deleted, and only
                        // if a TempVirtualFileId exists; nothing is added.
                        await UpdateVirtualFilesWithIdFromServer(request);
                    }

                    _logger.LogInformation("Command_Upload: Upload process completed. Domain: \"{Domain}\", share: \"{ShareName}\", path: \"{FilePath}\"", request.Share.Domain, request.Share.Name, request.FilePath);
                    await _commandRequestRepository.DeleteCommandRequest(commandRequest);
                    // Returns the server's DTO, which is null when the response had no event, with
                    // no error.
                    return (journalResponse?.ClientJournalEvent?.RfVirtualFile, null);
                }

                if (request.Dto.RfVirtualFile.EndOfFile > 0)
                {
                    // Content needs an upload Url; without one, the command request is deleted and
                    // an error returned.
                    if (string.IsNullOrEmpty(journalResponse?.Url))
                    {
                        _logger.LogError("Command_Upload: Upload process failed. Url for upload is empty. Path: \"{FilePath}\"", request?.FilePath);
                        await _commandRequestRepository.DeleteCommandRequest(commandRequest);
                        return (null, new NoClientJournalUrlProvidedError());
                    }

                    // Uploads EndOfFile bytes to the Url. A null result is handled below as a
                    // connection or server failure.
                    virtualFileDto = await _fileCacheService.UploadFileContentAsync(request.FilePath, (long)request.Dto.RfVirtualFile.EndOfFile, journalResponse.Url, request.Share.Domain, cancellationToken);
                }
                else
                {
                    // Empty files complete with the metadata response alone.
                    virtualFileDto = journalResponse?.ClientJournalEvent?.RfVirtualFile;
                }

                // The error type depends on connectivity at this moment. Execution still continues
                // to the completion log, cleanup and scan flag below, returning (null, error).
                if (virtualFileDto == null)
                {
                    if (!_internetConnectionMonitorService.IsConnected)
                    {
                        error = new NoInternetConnectionError();
                    }
                    else
                    {
                        error = new ServerUnavailableError();
                    }
                }
                else
                {
                    var virtualFile = _mapper.Map<VirtualFile>(virtualFileDto);
                    
                    //There's a link between MacOs and linux: Both use an UTF-8 but they use a different way to encode the characters.
                    //On Linux when using combining characters (for example 'ôö' char could be represented with the char 'o' followed by the combining char of '^' and the combining char of '¨'.
                    //On MacOs there's a preference to use the precomposed form. In this example it would be the actual char 'ö' how both http like this one or the File Control would be one(1) char instead of 3.
                    //WARNING: This could have a performing impact since we're iterating in all the characters of the publicName. 
                    virtualFile.PublicName = virtualFile.PublicName.Normalize(NormalizationForm.FormC);

                    // With a temporary id, the server record replaces the temporary one.
                    // LocalVirtualFileId keeps the temporary id, which the parent repair at the
                    // top of Handle can still look up.
                    if (!string.IsNullOrEmpty(request.TempVirtualFileId))
                    {
                        var virtualFileById = await _virtualFileRepository.GetVirtualFileById(request.TempVirtualFileId);

                        if (virtualFileById != null)
                        {
                            var share = await _shareRepository.GetShareById(virtualFileById.ShareId);
                            
                            // For a Normal share, the file takes that share's id, and takes the
                            // old parent only if it sat directly under the share (ShareId equal to
                            // ParentId). For a missing or other share type, the old parent is
                            // always kept.
                            if(share is not null && share.ShareType == Common.Enums.Shares.ShareType.Normal)
                            {
                                virtualFile.ShareId = share.Id;
                                if(virtualFileById?.ShareId == virtualFileById?.ParentId)
                                {
                                    virtualFile.ParentId = virtualFileById!.ParentId;
                                }
                            }
                            else
                            {
                                virtualFile.ParentId = virtualFileById.ParentId;
                            }
                        }

                        // Order matters: references are repointed to the server id, then the
                        // temporary row is deleted, then the new row is added.
                        await _virtualFileRepository.UpdateVirtualFilesWithTemporarlyId(request.TempVirtualFileId, virtualFile.Id);
                        await _virtualFileRepository.DeletePermanentlyVirtualFileById(request.TempVirtualFileId);
                        virtualFile.LocalVirtualFileId = request.TempVirtualFileId;

                        // If the chosen ShareId has no share row, the first share whose parent is
                        // that id is used; if there is none, the id stays as is.
                        if (await _shareRepository.GetShareById(virtualFile.ShareId) is null)
                        {
                            var parentShare = (await _shareRepository.GetSharesByParentId(virtualFile.ShareId)).FirstOrDefault();
                            if (parentShare is not null)
                            {
                                virtualFile.ShareId = parentShare.Id;
                            }
                        }

                        await _virtualFileRepository.AddVirtualFile(virtualFile);
                    }
                    else
                    {
                        // Without a temporary id, the record is updated rather than added.
                        await _virtualFileRepository.UpdateVirtualFile(virtualFile);
                    }

                    if (!string.IsNullOrEmpty(request.TempVirtualFileId))
                    {
                        // The result of this deletion is ignored, unlike in the folder branch,
                        // which falls back to updating the placeholder identity.
                        await _mediator.Send(new DeletePlaceholderCommand { Id = request.TempVirtualFileId });
                    }

                    // Only existing files are renamed. A path that changes under FormC
                    // normalization is moved to the normalized name, and a placeholder with the
                    // server id is created there.
                    if (File.Exists(request.FilePath))
                    {

                        var fileNormalized = request.FilePath.Normalize(NormalizationForm.FormC);
                        if (!string.Equals(request.FilePath, fileNormalized, StringComparison.Ordinal))
                        {
                            File.Move(request.FilePath, fileNormalized);
                            // The old name is deleted if it still exists after the move.
                            if (File.Exists(request.FilePath))
                                File.Delete(request.FilePath);

                            // The record is mapped to a placeholder DTO, wrapped into a
                            // placeholder info, and passed as a one-element array.
                            var placeholder = _mapper.Map<IxreVex.Client.CloudDriveLibrary.Models.DTOs.Placeholder>(virtualFile);
                            using (var safePlaceholders = new IxreVex.Client.CloudDriveLibrary.Models.SafePlaceHolderList())
                            {
                                var addInfo = IxreVex.Client.CloudDriveLibrary.Helpers.CloudDriveHelper.CreatePlaceholderInfo(placeholder);
                                safePlaceholders.Add(addInfo);

                                var info = safePlaceholders?.ToArray();
                                string? folderToCreateInfo = Path.GetDirectoryName(fileNormalized)?.TrimEnd().TrimStart();

                                if (Directory.Exists(folderToCreateInfo))
                                {
                                    // Vanara call into the Windows cloud filter API, creating one
                                    // placeholder in the file's folder. A failure is only logged
                                    // and does not stop the steps below.
                                    Vanara.PInvoke.HRESULT result = Vanara.PInvoke.CldApi.CfCreatePlaceholders(folderToCreateInfo, info, 1, Vanara.PInvoke.CldApi.CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE, out var entriesProcessed);
                                    if (!result.Succeeded)
                                    {
                                        _logger.LogError("Failed to create placeholder for {VirtualFileId}, {ResultCode}", virtualFile.Id, result.Code);
                                    }
                                }
                                else
                                {
                                    _logger.LogError($@"Folder path doesn't exist {folderToCreateInfo} - Failed to create placeholder for {virtualFile.Id}");
                                }
                                
                                // Whether or not creation succeeded, the placeholder at the
                                // normalized path gets the server id, is marked in sync and is
                                // reloaded.
                                using var existingPlaceholder = new IxreVex.Client.CloudDriveLibrary.Helpers.ExtendedPlaceholderState(fileNormalized);
                                existingPlaceholder.UpdatePlaceholderIdentity(virtualFile.Id, _logger);
                                
                                existingPlaceholder.SetInSyncState(Vanara.PInvoke.CldApi.CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC);
                                existingPlaceholder.Reload();
                            }
                        }
                    }
                }

                // Reached both on success and when virtualFileDto is null. In both cases the
                // command request is deleted and the share's IsScanNeed flag is set to true.
                _logger.LogInformation("Command_Upload: Upload process completed. Domain: \"{Domain}\", share: \"{ShareName}\", path: \"{FilePath}\"", request.Share.Domain, request.Share.Name, request.FilePath);
                await _commandRequestRepository.DeleteCommandRequest(commandRequest);
                await _shareRepository.UpdateIsScanNeedAsync(request!.Share!.Id, true);
                return (virtualFileDto, error);
            }
            catch (Exception exception)
            {
                // An exception inside the try returns a null file and leaves the command request
                // stored. error becomes NoInternetConnectionError when offline; otherwise it keeps
                // its earlier value.
                if (!_internetConnectionMonitorService.IsConnected)
                {
                    error = new NoInternetConnectionError();
                }

                _logger.LogError(exception, "Command_Upload: Exception occurred in upload process. Domain: \"{Domain}\", share: \"{ShareName}\", path: \"{FilePath}\"', message: \"{Message}\"", request.Share.Domain, request.Share.Name, request.FilePath, exception.Message);
                return (null, error);
            }
        }

        /// <summary>
        /// Folder-side counterpart of the temporary-record swap in Handle. With a
        /// TempVirtualFileId, it adjusts share and parent from the temporary record, repoints
        /// references, deletes the temporary row and adds virtualFile. Without one, it updates
        /// virtualFile if given. Called with null, it only deletes the temporary row.
        /// </summary>
        private async Task UpdateVirtualFilesWithIdFromServer(UploadFileCommand request, VirtualFile? virtualFile = null)
        {
            if (!string.IsNullOrEmpty(request.TempVirtualFileId))
            {
                var virtualFileById = await _virtualFileRepository.GetVirtualFileById(request.TempVirtualFileId);

                if (virtualFileById != null)
                {
                    var share = await _shareRepository.GetShareById(virtualFileById.ShareId);

                    // Unlike Handle, a missing or non-Normal share leaves virtualFile's parent and
                    // share unchanged.
                    if(share != null && share.ShareType == Common.Enums.Shares.ShareType.Normal)
                    {
                        if (virtualFile != null)
                        {
                            virtualFile.ShareId = share.Id;

                            if (virtualFileById.ShareId == virtualFileById.ParentId)
                            {
                                virtualFile.ParentId = virtualFileById.ParentId;
                            }
                        }
                    }
                }

                if (virtualFile is not null)
                {
                    // References are repointed before the temporary row is deleted, matching the
                    // order used in Handle.
                    await _virtualFileRepository.UpdateVirtualFilesWithTemporarlyId(request.TempVirtualFileId, virtualFile!.Id);
                }

                await _virtualFileRepository.DeletePermanentlyVirtualFileById(request.TempVirtualFileId);

                if (virtualFile is not null)
                {
                    // The temporary id is kept on the new row so it can still be found through
                    // GetVirtualFileByLocalVirtualFileId.
                    virtualFile.LocalVirtualFileId = request.TempVirtualFileId;
                    await _virtualFileRepository.AddVirtualFile(virtualFile);
                }
            }
            else if (virtualFile is not null)
            {
                await _virtualFileRepository.UpdateVirtualFile(virtualFile);
            }
        }
    }
}
