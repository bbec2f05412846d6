/*
 * Turns envelopes arriving from the hub into local changes. Broadcast envelopes carry a file
 * journal event. The event is mapped to a VirtualFile, given the share it belongs to locally, and
 * checked against files open on disk. It is then applied through mediator commands that update the
 * local store and the placeholders, followed by notifications, read-only handling, a session event
 * and hydration. Domain events resync companies and shares, and catch-up envelopes resync one
 * share. Initialize wires the hub, connectivity and conflict events. Envelopes for open files are
 * parked in the conflict service, keyed by full path, and a polling loop replays them once the
 * file is closed.
 */
using AutoMapper;
using MediatR;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Files;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.Companies;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Commands.Sync;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Authorization;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.Core.Controls.Queries.Users;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.HubClient.Interfaces;
using IxreVex.Client.HubClientHandler.Interfaces;
using System.Text;
using System.Text.Json;
using IxreVex.Client.Core.Controls.Commands.SignalR;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;

namespace IxreVex.Client.HubClientHandler.Services
{
    /// <summary>
    /// All fields are readonly, so the handler keeps no state of its own; parked envelopes live in
    /// the conflict file service.
    /// </summary>
    public class SignalRClientHandler : IHubClientHandler
    {
        /// <summary>
        /// Hub client whose EnvelopeReceived and Disconnected events drive this handler.
        /// </summary>
        private readonly IHubClient _signalRService;
        private readonly IMapper _mapper;
        private readonly IMediator _mediator;
        private readonly IConfigService _configService;
        /// <summary>
        /// Holds envelopes for files that were open when they arrived, keyed by full path, and
        /// raises ConflictFileRemoved.
        /// </summary>
        private readonly IConflictFileService _conflictFileService;
        private readonly IInternetConnectionMonitorService _internetConnectionMonitorService;
        private readonly ILogger<SignalRClientHandler> _logger;
        private readonly ILanguageLabelService _languageLabelService;
        /// <summary>
        /// Separator between a label and a file name in notification text, e.g. the translated
        /// delete label + " : " + "report.docx".
        /// </summary>
        private const string NotificationDelimiter = " : ";

        public SignalRClientHandler(IHubClient signalRService, IMapper mapper, IMediator mediator, IConfigService configService, IConflictFileService conflictFileService, IInternetConnectionMonitorService internetConnectionMonitorService, ILogger<SignalRClientHandler> logger, ILanguageLabelService languageLabelService)
        {
            _signalRService = signalRService;
            _mapper = mapper;
            _mediator = mediator;
            _internetConnectionMonitorService = internetConnectionMonitorService;
            _configService = configService;
            _conflictFileService = conflictFileService;
            _logger = logger;
            _languageLabelService = languageLabelService;
        }

        /// <summary>
        /// Each call adds one more subscription to every event, so envelopes would be handled once
        /// per call; it should run once per instance.
        /// </summary>
        public void Initialize()
        {
            _logger.LogInformation("SignalR Handler Initialized");

            _signalRService.EnvelopeReceived += (sender, envelope) =>
            {
                // Task.Run hands processing off the hub's event thread. The task is not awaited,
                // so several envelopes can be processed at the same time and their exceptions are
                // not observed here.
                Task.Run(() => ReceiveEnvelope(envelope));
            };

            _signalRService.Disconnected += (sender, domain) =>
            {
                // Only the dropped domain is reconnected, and only while the internet is up. When
                // connectivity returns, the handler below reconnects every hub instead.
                if (_internetConnectionMonitorService.IsConnected)
                {
                    _mediator.Send(new ConnectToHubComand { Domain = domain });
                }
            };

            // The async lambda is used as an event handler, so the try/catch is what keeps a
            // failed reconnect from escaping as an unhandled exception.
            _internetConnectionMonitorService.ConnectionStatusChanged += async isConnected =>
            {
                if (isConnected)
                {
                    try
                    {
                        // Every hub is disconnected first, so stale connections are dropped before
                        // all of them are connected again.
                        await _mediator.Send(new DisconnectFromAllHubComand());
                        await _mediator.Send(new ConnectToAllHubCommand());
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Reconnecting the hubs after the connection came back failed");
                    }
                }
            };

            _conflictFileService.ConflictFileRemoved += OnConflictFileRemoved;
        }

        /// <summary>
        /// Dispatches on MessageType; any other type is ignored without logging.
        /// </summary>
        public async Task ReceiveEnvelope(Envelope envelope)
        {
            if (envelope.MessageType == MessageType.BroadCast)
            {
                _logger.LogInformation("Receive envelop message");
                await ReceiveBroadCast(envelope);
            }
            else if (envelope.MessageType == MessageType.DomainEvent)
            {
                _logger.LogInformation("Receive domain event");
                await ReceiveDomainEvent(envelope);
            }
            else if (envelope.MessageType == MessageType.CatchUp)
            {
                _logger.LogInformation("Receive CatchUp message for share {0}", envelope.RnaReciver);
                // For catch-up envelopes RnaReciver carries the share id, and the whole share is
                // resynced with notifications shown.
                await _mediator.Send(new SyncVirtualFilesCommand { ShareId = envelope.RnaReciver, HandleCatchup = true, ShowNotification = true });
            }
        }

        /// <summary>
        /// Applies one file journal event. It works out the owning share, defers the event if any
        /// local path of the file is open, clears read-only flags, and runs the per-type store and
        /// placeholder change. It then restores attributes, records a session event and hydrates.
        /// HandleFileConflict calls it again to replay parked envelopes.
        /// </summary>
        private async Task ReceiveBroadCast(Envelope envelope)
        {
            var message = JsonSerializer.Deserialize<ClientJournalEventDto>(envelope.Message);
            var virtualFile = _mapper.Map<VirtualFile>(message.RfVirtualFile);
            // Converts the name to composed Unicode form and strips trailing whitespace, e.g. "e"
            // plus a combining accent becomes "é", and "a.txt  " becomes "a.txt".
            virtualFile.PublicName = virtualFile.PublicName.Normalize(NormalizationForm.FormC).TrimEnd();

            //This is a move event 
            var virtualFileFromDb = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFile.Id });
            // When the file is already known locally, its stored ShareId replaces the one in the
            // payload.
            if (virtualFileFromDb != null)
            {
                if (virtualFileFromDb.ShareId != virtualFile.ShareId)
                {
                    virtualFile.ShareId = virtualFileFromDb.ShareId;
                }
            }

            //This is an Event where in the payload for a file or folder the parent is on sharedVirtualFileid
            if (virtualFileFromDb == null)
            {
                // For a file not yet stored locally, the share is derived from its parent.
                var parentId = virtualFile.ParentId;

                var shareForVirtualFile = await _mediator.Send(new GetShareBySharedVirtualFileIdQuery { Id = parentId });
                // The parent is the root folder shared by a share. The share id then becomes both
                // ShareId and ParentId, e.g. parent folder F shared as share S gives ShareId = S
                // and ParentId = S.
                if (shareForVirtualFile != null)
                {
                    virtualFile.ShareId = shareForVirtualFile.Id;
                    virtualFile.ParentId = shareForVirtualFile.Id;
                }
                else
                {
                    // Otherwise the parent is looked up as a local file, and its share is
                    // inherited. If the parent is not found either, the payload's ShareId stays.
                    var virtualFileForShare = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = parentId });
                    if (virtualFileForShare != null)
                    {
                        if (virtualFileForShare.ShareId != virtualFile.ShareId)
                        {
                            virtualFile.ShareId = virtualFileForShare.ShareId;
                        }
                    }
                }
            }

            // Looked up only after the share id has been settled above; its association type
            // decides the final read-only flag.
            var share = await _mediator.Send(new GetLocalShareByIdQuery() { Id = virtualFile.ShareId });

            var rootFolder = _configService.CloudDriveContext.LocalRootFolder;
            // A file may resolve to several local paths, so each one is checked for an open
            // handle.
            var nestedPaths = await _mediator.Send(new GetVirtualFilePathsQuery { VirtualFileId = virtualFile.Id });

            // Overwritten for every non-empty path, so it ends up reflecting the last path in the
            // loop.
            bool wasReadOnly = false;

            var isLockOrUnlockEvent = message.ClientJournalEventType == ClientJournalEventType.LockFile ||
                                      message.ClientJournalEventType == ClientJournalEventType.UnlockFile;

            foreach (var nestedPath in nestedPaths)
            {
                var fullPath = !string.IsNullOrEmpty(nestedPath) ? Path.Combine(rootFolder, nestedPath) : "";

                bool isOpen = await _mediator.Send(new CheckIsFileOpenCommand() { FullPath = fullPath });

                bool isDirectory = Directory.Exists(fullPath);
                // An open non-directory file defers the whole event. The user is notified, lock
                // state is stored at once for lock events, and the envelope is parked.
                if (isOpen && !isDirectory)
                {
                    // GetDirectoryName returns null for a root path, in which case the full path
                    // itself is used.
                    var parentDirectory = Path.GetDirectoryName(fullPath) ?? fullPath;

                    // E.g. root C:\Drive and file C:\Drive\A\b.txt give the relative path "A".
                    var relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, parentDirectory);

                    await _mediator.Publish(new FileConflictNotification
                    {
                        FullPath = fullPath,
                        RelativePath = relativePath,
                        ShouldOpen = true,
                        UserName = message.UserOrigin,
                        VirtualFileName = virtualFile.PublicName
                    });

                    if (isLockOrUnlockEvent)
                    {
                        await _mediator.Send(new UpdateLockOrUnlockForVirtualFileCommand()
                        {
                            VirtualFile = virtualFile
                        });
                    }

                    _conflictFileService.AddToDictionary(fullPath, envelope);
                    // Awaiting this loop means the current call returns only after every parked
                    // file has been closed and replayed.
                    await HandleFileConflict();
                    return;
                }
                else if (!string.IsNullOrEmpty(fullPath))
                {
                    var fileInfo = new System.IO.FileInfo(fullPath);
                    wasReadOnly = fileInfo?.IsReadOnly ?? false;

                    // The read-only flag is cleared before the change so placeholder operations
                    // can modify the file; wasReadOnly lets it be put back afterwards.
                    if (wasReadOnly && fileInfo != null)
                    {
                        try
                        {
                            fileInfo.IsReadOnly = false; // normalize to writable
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning("Could not clear ReadOnly attribute for '{Path}': {Msg}", fullPath, ex.Message);
                        }
                    }
                }
            }

            // Both values go into the session event. fileName is set only for deletes, and
            // customMessage stays empty for event types not handled below.
            string customMessage = string.Empty;
            string fileName = string.Empty;
            if (message.ClientJournalEventType == ClientJournalEventType.Create)
            {
                // The notification gets the untranslated label key, while customMessage below uses
                // the translated label.
                var fileOrFolder = virtualFile.IsFile ? "FILE101" : "l_CreateFolder";
                await CreateVirtualFile(virtualFile);
                await _mediator.Send(new ShowNotificationCommand
                {
                    Notification = new FileOperationSuccess("l_syncronizing", fileOrFolder + NotificationDelimiter + virtualFile.PublicName, message.UserOrigin, true)
                });
                if (virtualFile.IsFile)
                {
                    // Only files change disk usage; the new size is added and a recalculation is
                    // requested.
                    await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                    {
                        ShareId = virtualFile.ShareId,
                        FileSize = virtualFile.EndOfFile,
                        SizeOnDisk = 0,
                        IsNeedRecalculation = true
                    });

                }
                customMessage = _languageLabelService.GetTranslation(fileOrFolder) + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
            }
            else if (message.ClientJournalEventType == ClientJournalEventType.Delete)
            {
                await DeleteVirtualFile(virtualFile);
                // The size is subtracted, e.g. EndOfFile 2048 gives FileSize -2048.
                await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                {
                    ShareId = virtualFile.ShareId,
                    FileSize = -virtualFile.EndOfFile,
                    IsNeedRecalculation = true
                });
                customMessage = _languageLabelService.GetTranslation("l_Delete") + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
                fileName = virtualFile.PublicName;
            }
            else if (message.ClientJournalEventType == ClientJournalEventType.Rename)
            {
                await RenameVirtualFile(virtualFile);
                customMessage = _languageLabelService.GetTranslation("l_Rename") + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
            }
            else if (message.ClientJournalEventType == ClientJournalEventType.Update)
            {
                await UpdateVirtualFile(virtualFile);
                // No size delta is known for an edit, so only a recalculation is requested.
                await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                {
                    ShareId = virtualFile.ShareId,
                    IsNeedRecalculation = true
                });
                customMessage = _languageLabelService.GetTranslation("l_Edit") + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
            }
            else if (message.ClientJournalEventType == ClientJournalEventType.Undelete)
            {
                // Undelete and Recover use the same path and label. Unlike Create, they add the
                // size without requesting a recalculation.
                await CreateVirtualFile(virtualFile);
                await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                {
                    ShareId = virtualFile.ShareId,
                    FileSize = virtualFile.EndOfFile,
                    SizeOnDisk = 0
                });
                customMessage = _languageLabelService.GetTranslation("l_Recover") + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
            }
            else if (message.ClientJournalEventType == ClientJournalEventType.Recover)
            {
                await CreateVirtualFile(virtualFile);
                await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                {
                    ShareId = virtualFile.ShareId,
                    FileSize = virtualFile.EndOfFile,
                    SizeOnDisk = 0
                });
                customMessage = _languageLabelService.GetTranslation("l_Recover") + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
            }
            else if (message.ClientJournalEventType == ClientJournalEventType.LockFile)
            {
                await LockUnlockVirtualFile(virtualFile);
                customMessage = _languageLabelService.GetTranslation("l_LockFile") + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
            }
            else if (message.ClientJournalEventType == ClientJournalEventType.UnlockFile)
            {
                await LockUnlockVirtualFile(virtualFile);
                customMessage = _languageLabelService.GetTranslation("l_UnlockFile") + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
            }
            else if (message.ClientJournalEventType == ClientJournalEventType.Copy)
            {
                await CreateVirtualFile(virtualFile);
                await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                {
                    ShareId = virtualFile.ShareId,
                    FileSize = virtualFile.EndOfFile,
                    SizeOnDisk = 0
                });
                customMessage = _languageLabelService.GetTranslation("l_Copy") + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
            }
            else if (message.ClientJournalEventType == ClientJournalEventType.Move)
            {
                await MoveVirtualFile(virtualFile);
                customMessage = _languageLabelService.GetTranslation("l_Move") + NotificationDelimiter + virtualFile.PublicName + " " + message.UserOrigin;
            }

            // Read after the change so it reflects the new name or location; it is empty when the
            // path cannot be resolved.
            var virtualFilePath = await _mediator.Send(new GetVirtualFilePath { VirtualFileId = virtualFile.Id });
            var fullVirtualPath = !string.IsNullOrEmpty(virtualFilePath) ? Path.Combine(rootFolder, virtualFilePath) : "";
            
            if (!string.IsNullOrEmpty(fullVirtualPath))
            {
                // Re-apply or set attributes for the created/updated file at the true virtual path
                var finalInfo = new System.IO.FileInfo(fullVirtualPath);
                if (finalInfo != null)
                {
                    // Determine whether to enforce ReadOnly:
                    var shouldMarkReadOnly = (wasReadOnly && message.ClientJournalEventType != ClientJournalEventType.UnlockFile) || share.ShareAssociationType == ShareAssociationType.Read;
                    try
                    {
                        finalInfo.IsReadOnly = shouldMarkReadOnly;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning("Could not set file attributes for '{Path}': {Msg}", fullVirtualPath, ex.Message);
                    }
                }
            }

            // Runs for every broadcast, including unhandled types, with whatever message and path
            // were built.
            await _mediator.Send(new UpsertLocalSessionEventSignalRCommand()
            {
                CustomMessage = customMessage,
                FullPath = fullVirtualPath,
                FileName = fileName
            });

            // Hydration runs last, after the store and placeholders have been updated.
            await _mediator.Send(new HydrateIfSyncStartedCommand
            {
                Id = virtualFile.Id
            });
        }

        /// <summary>
        /// Any domain event resyncs companies, then shares, and shows a notification. The `?.` also
        /// covers a payload that deserializes to null.
        /// </summary>
        private async Task ReceiveDomainEvent(Envelope envelope)
        {
            var message = JsonSerializer.Deserialize<DomainEventDto>(envelope.Message);

            await SyncCompanies();
            await _mediator.Send(new SyncSharesCommand());

            await _mediator.Send(new ShowNotificationCommand
            {
                Notification = new FileOperationInformation("l_syncronizing", "l_ShareView", "l_DoneButton", true)
            });

            if (message?.DomainEventType == DomainEventType.UserUpdateAcls)
            {
                // For ACL updates, the hub of the sending domain is disconnected and connected
                // again.
                await _mediator.Send(new DisconnectFromHubCommand { Domain = envelope.RnaSender });
                await _mediator.Send(new ConnectToHubComand { Domain = envelope.RnaSender });
            }
        }

        /// <summary>
        /// The placeholder is created only when the local store reports the file as added.
        /// </summary>
        private async Task CreateVirtualFile(VirtualFile virtualFile)
        {
            if (await _mediator.Send(new AddLocalVirtualFileCommand { VirtualFile = virtualFile }))
            {
                await _mediator.Send(new CreatePlaceholderCommand { VirtualFile = virtualFile });
            }
        }

        /// <summary>
        /// The placeholder is removed first. The stored record is deleted only if that succeeds, so
        /// a failure keeps the record matching the file still on disk.
        /// </summary>
        private async Task DeleteVirtualFile(VirtualFile virtualFile)
        {
            if (await _mediator.Send(new DeletePlaceholderCommand { Id = virtualFile.Id }))
            {
                await _mediator.Send(new DeletePermanentlyLocalVirtualFileCommand { Id = virtualFile.Id });
            }
        }

        private async Task RenameVirtualFile(VirtualFile virtualFile)
        {
            // The stored record is updated only when the placeholder rename succeeds.
            if (await _mediator.Send(new RenamePlaceholderCommand { VirtualFile = virtualFile }))
            {
                await _mediator.Send(new UpdateLocalVirtualFileCommand { VirtualFile = virtualFile });
            }
        }
        private async Task UpdateVirtualFile(VirtualFile virtualFile)
        {
            // Events without a VersionId are ignored entirely.
            if (virtualFile?.VersionId == null)
            {
                return;
            }

            if (await _mediator.Send(new UpdateLocalVirtualFileCommand { VirtualFile = virtualFile }))
            {
                //After changing the versioning if one edit a file a new version is made and therefore we have a new reason to delete it
                if (await _mediator.Send(new DeletePlaceholderCommand { Id = virtualFile.Id }))
                {
                    await _mediator.Send(new CreatePlaceholderCommand { VirtualFile = virtualFile });
                }
            }
        }

        /// <summary>
        /// Moves a stored file. Old paths are read before the record update and new paths after it,
        /// since the path queries resolve from the local store. The placeholder is moved only when
        /// both paths of a pair are non-empty.
        /// </summary>
        private async Task MoveVirtualFile(VirtualFile virtualFile)
        {
            var virtualFileFromDb = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFile.Id });
            var shareFromDb = await _mediator.Send(new GetLocalShareByIdQuery { Id = virtualFile.ShareId });

            // A file unknown locally is not moved.
            if (virtualFileFromDb == null) 
                return;

            //If the parent of the file is not in db then delete the file from disk and from file system
            if (await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFile.ParentId }) == null)
            {
                // The new parent is neither a stored file nor a share, so the file has left
                // everything this client holds. Its placeholder and record are removed.
                if (await _mediator.Send(new GetLocalShareByIdQuery { Id = virtualFile.ParentId }) == null)
                {
                    if (await _mediator.Send(new DeletePlaceholderCommand { Id = virtualFile.Id }))
                    {
                        await _mediator.Send(new DeletePermanentlyLocalVirtualFileCommand { Id = virtualFile.Id }); }
                    return;
                }
            }

            var oldPath = string.Empty;
            var oldPathSubshare = string.Empty;
            var newPath = string.Empty;
            var newPathSubshare = string.Empty;

            if (shareFromDb.ShareType == ShareType.Normal)
                oldPath = await _mediator.Send(new GetVirtualFilePath { VirtualFileId = virtualFile.Id });

            // A subshare has its own path, plus a path through its parent share when ParentShareId
            // is set. A normal share has only the full path.
            if (shareFromDb.ShareType == ShareType.SubShare)
            {
                oldPathSubshare = await _mediator
                    .Send(new GetVirtualFilePath { VirtualFileId = virtualFile.Id, InSubshare = true });
                if (shareFromDb.ParentShareId != null)
                    oldPath = await _mediator.Send(new GetVirtualFilePath { VirtualFileId = virtualFile.Id });
            }

            // New paths are computed and placeholders moved only if the store accepted the updated
            // parent.
            if (await _mediator.Send(new UpdateLocalVirtualFileCommand { VirtualFile = virtualFile }))
            {
                if (shareFromDb.ShareType == ShareType.Normal)
                    newPath = await _mediator.Send(new GetVirtualFilePath { VirtualFileId = virtualFile.Id });

                if (shareFromDb.ShareType == ShareType.SubShare)
                {
                    newPathSubshare = await _mediator
                        .Send(new GetVirtualFilePath { VirtualFileId = virtualFile.Id, InSubshare = true });
                    if (shareFromDb.ParentShareId != null)
                        newPath = await _mediator.Send(new GetVirtualFilePath { VirtualFileId = virtualFile.Id });
                }

                if (!string.IsNullOrEmpty(oldPath) && !string.IsNullOrEmpty(newPath))
                    await _mediator.Send(new MovePlaceholderCommand { OldPathInSyncRoot = oldPath, NewPathInSyncRoot = newPath });

                if (!string.IsNullOrEmpty(oldPathSubshare) && !string.IsNullOrEmpty(newPathSubshare))
                    await _mediator.Send(new MovePlaceholderCommand { OldPathInSyncRoot = oldPathSubshare, NewPathInSyncRoot = newPathSubshare });
            }
        }

        private async Task LockUnlockVirtualFile(VirtualFile virtualFile)
        {
            // Access is updated only when the lock state change is accepted.
            if (await _mediator.Send(new UpdateLockOrUnlockForVirtualFileCommand { VirtualFile = virtualFile }))
            {
                await _mediator.Send(new UpdateVirtualFileAccessCommand { VirtualFile = virtualFile });
            }
        }
        /// <summary>
        /// Polls parked envelopes every 10 seconds until none remain. Each file that is no longer
        /// open is removed from the dictionary and replayed through ReceiveBroadCast. A file that
        /// is open again at replay is parked anew and starts a nested loop.
        /// </summary>
        private async Task HandleFileConflict()
        {
            while (_conflictFileService.GetDictionary().Count > 0)
            {
                // ToList snapshots the entries, because removing from the dictionary while
                // enumerating it directly would invalidate the enumeration.
                foreach (var dictElem in _conflictFileService.GetDictionary().ToList())
                {
                    var message = JsonSerializer.Deserialize<ClientJournalEventDto>(dictElem.Value.Message);
                    var virtualFile = _mapper.Map<VirtualFile>(message.RfVirtualFile);
                    if (!await _mediator.Send(new CheckIsFileOpenCommand() { FullPath = dictElem.Key }))
                    {
                        _conflictFileService.RemoveFromDictionary(dictElem.Key);

                        // For parked lock events the placeholder is recreated before the replay.
                        if (message.ClientJournalEventType == ClientJournalEventType.LockFile)
                        {
                            if (await _mediator.Send(new DeletePlaceholderCommand { Id = virtualFile.Id }))
                            {
                                await _mediator.Send(new CreatePlaceholderCommand { VirtualFile = virtualFile });
                            }
                        }
                        await ReceiveBroadCast(dictElem.Value);
                    }
                }

                await Task.Delay(TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// Tells the UI that a parked file is no longer open (ShouldOpen = false). The handler is
        /// void, so the published task is not awaited.
        /// </summary>
        private void OnConflictFileRemoved(string path, Envelope envelope)
        {
            var message = JsonSerializer.Deserialize<ClientJournalEventDto>(envelope.Message);
            var virtualFile = _mapper.Map<VirtualFile>(message.RfVirtualFile);

            var relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, path);

            _mediator.Publish(new FileConflictNotification
            {
                FullPath = path,
                RelativePath = relativePath,
                ShouldOpen = false,
                UserName = message.UserOrigin,
                VirtualFileName = virtualFile.PublicName
            });
        }

        /// <summary>
        /// Needs the current user and domains. Companies are stored only when the query returns at
        /// least one.
        /// </summary>
        private async Task SyncCompanies()
        {
            var user = await _mediator.Send(new GetUserQuery());
            var domains = await _mediator.Send(new GetUserDomainsQuery());

            var companies = await _mediator.Send(new GetUserCompaniesQuery { Domains = domains.ToList(), UserId = user.Id });

            if (companies != null && companies.Count() > 0)
            {
                await _mediator.Send(new AddCompaniesLocalCommand { Companies = companies.ToList() });
            }
        }
    }
}
