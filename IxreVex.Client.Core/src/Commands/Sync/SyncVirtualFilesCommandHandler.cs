/*
 * Brings the local virtual-file records and the Windows cloud-files placeholders under the sync
 * root in line with server catchup data, one share at a time. Handle reads every share, picks the
 * ones in scope, and pages CatchupAsync until it reaches the share's tick. It then splits the
 * records into deletions and upserts, removes deleted items locally, and upserts depth by depth:
 * new records go through AddVirtualFilesAndCreatePlaceHolders, and existing ones go through
 * UpdateVirtualFile, two at a time. Both upsert paths end in CreatePlaceholder. SharesFromDb and
 * _userId are set by Handle and read by the private helpers, so Handle has to set them before the
 * helpers run.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.CloudDriveLibrary.Shell;
using IxreVex.Client.CloudDriveManage.Interfaces;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Helper;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using System.Diagnostics;
using System.Text;

namespace IxreVex.Client.Core.Controls.Commands.Sync;

/// <summary>
/// MediatR handler for SyncVirtualFilesCommand. The fields SharesFromDb and _userId are per-run
/// state and are overwritten at the start of each Handle call on this instance.
/// </summary>
public class SyncVirtualFilesCommandHandler : IRequestHandler<SyncVirtualFilesCommand>
{
    private readonly IShareRepository _shareRepository;
    private readonly IVirtualFileRepository _virtualFileRepository;
    private readonly ISessionEventRepository _sessionEventRepository;
    private readonly IMapper _mapper;
    private readonly IClientGatewayService _clientGatewayService;
    private readonly IConfigService _configService;
    private readonly IFileAccessService _fileAccessService;
    private readonly ILogger<SyncVirtualFilesCommandHandler> _logger;
    private readonly ILockOrUnlockService _lockOrUnlockService;
    private readonly IAuthenticationService _authenticationService;
    private readonly IMediator _mediator;
    private readonly ICloudDriveManager _cloudDriveManager;
    /// <summary>
    /// Every share from the repository, reloaded at the start of Handle. The helpers build Id-keyed
    /// dictionaries from it for path resolution, so a duplicate share Id would make ToDictionary
    /// throw.
    /// </summary>
    private List<Share> SharesFromDb = new();
    /// <summary>
    /// Every relative path from the helper resolver is combined with this root, and session-event
    /// lookups use paths relative to it.
    /// </summary>
    private readonly string _localRootFolder = string.Empty;
    /// <summary>
    /// Compared with LockedBy to decide whether a lock belongs to the current user, which affects
    /// permissions and the read-only attribute.
    /// </summary>
    private string _userId = string.Empty;


    public SyncVirtualFilesCommandHandler(
        IShareRepository shareRepository,
        IMapper mapper,
        IClientGatewayService clientGatewayService,
        IVirtualFileRepository virtualFileRepository,
        ISessionEventRepository sessionEventRepository,
        IConfigService configService,
        IFileAccessService fileAccessService,
        ILogger<SyncVirtualFilesCommandHandler> logger,
        ILockOrUnlockService lockOrUnlockService,
        IAuthenticationService authenticationService,
        IMediator mediator,
        ICloudDriveManager cloudDriveManager)
    {
        _shareRepository = shareRepository;
        _virtualFileRepository = virtualFileRepository;
        _sessionEventRepository = sessionEventRepository;
        _mapper = mapper;
        _clientGatewayService = clientGatewayService;
        _configService = configService;
        _fileAccessService = fileAccessService;
        _logger = logger;
        _lockOrUnlockService = lockOrUnlockService;
        _authenticationService = authenticationService;
        _mediator = mediator;
        _cloudDriveManager = cloudDriveManager;
        // Read once at construction, so a later change to the configured root is not seen by this
        // instance.
        _localRootFolder = _configService.CloudDriveContext.LocalRootFolder;
    }

    /// <summary>
    /// For each selected share, fetches all changes since LastAppliedTick, applies deletions and
    /// then upserts to the database and the sync root, and records the server tick. A failure in
    /// one share is logged, an error toast is shown, and the loop moves on. That share's tick is
    /// not advanced, so the next run starts again from the same tick.
    /// </summary>
    public async Task Handle(SyncVirtualFilesCommand request, CancellationToken cancellationToken)
    {
        var globalSw = Stopwatch.StartNew();
        _logger.LogInformation("Sync virtualFiles started at {Time}", DateTime.Now);
        SharesFromDb = await _shareRepository.GetShares();
        var shares = new List<Share>();

        // With a ShareId, the scope is that share plus every share whose ParentShareWithNoAccessId
        // equals it. Without a ShareId, every stored share is processed.
        if (request.ShareId != null)
        {
            var sharesFromRequest = SharesFromDb.Where(s => s.Id == request.ShareId || (s.ParentShareWithNoAccessId == request.ShareId)).ToList();
            if (sharesFromRequest != null)
            {
                shares.AddRange(sharesFromRequest);
            }
        }
        else
        {
            // This assigns the same list instance as SharesFromDb, not a copy.
            shares = SharesFromDb;
        }
        var virtualFileHelperResolver = new VirtualFilesHelperResolver();

        _userId = await _authenticationService.GetUserId();
        var sharesDict = SharesFromDb.ToDictionary(s => s.Id);

        foreach (var share in shares)
        {
            // When OnlySubShares is set, only shares of type SubShare are processed; otherwise
            // every share in scope is.
            if (!request.OnlySubShares || (share.ShareType == ShareType.SubShare))
            {
                try
                {
                    if (share is null)
                        continue;

                    var shareSw = Stopwatch.StartNew();
                    _logger.LogInformation("Processing share - ID: {ShareId} with name: {ShareName}", share.Id, share.Name);
                    bool isSubshare = share.ShareType == ShareType.SubShare;

                    var localFetchSw = Stopwatch.StartNew();
                    // Snapshot of local records taken before any change. It later decides which
                    // deletions exist locally and, with SyncLocalVirtualFiles, which local records
                    // are fed back into the upsert pass.
                    var localVirtualFiles = await _virtualFileRepository.GetVirtualFilesFromSubSharesAndShareByParentShareId(share.Id);
                    localFetchSw.Stop();

                    var virtualFilesToDelete = new List<VirtualFile>();
                    var virtualFilesToUpsert = new List<VirtualFile>();

                    var catchup = new CatchupDto();

                    var catchupSw = Stopwatch.StartNew();
                    int batchSize = 10000; 
                    // The tick is passed twice to CatchupAsync, both times as the same starting
                    // value.
                    long fromTick = share.LastAppliedTick;
                    List<VirtualFileDto> virtualFiles = new List<VirtualFileDto>();

                    // The first page is always requested, so each share costs at least one gateway
                    // call even when nothing changed.
                    catchup = await _clientGatewayService.CatchupAsync(share.AclToken, share.Id, fromTick, batchSize, fromTick,share.Domain);
                    fromTick = catchup.LargestTick;
                    virtualFiles.AddRange(catchup.RfVirtualFiles);
                    
                    bool getNewCatchup = true;
                    // Pages are requested while the largest tick seen is below the server's
                    // ShareTick. Example: LastAppliedTick 0 and ShareTick 25000, with pages ending
                    // at 10000, 20000 and 25000, gives three calls; the loop stops once fromTick
                    // reaches 25000.
                    while (getNewCatchup)
                    {
                        if (fromTick < catchup.ShareTick)
                        {
                            catchup = await _clientGatewayService.CatchupAsync(share.AclToken, share.Id, fromTick, batchSize, fromTick, share.Domain);
                            virtualFiles.AddRange(catchup.RfVirtualFiles);
                            fromTick = catchup.LargestTick;
                        }
                        else 
                        {
                            getNewCatchup = false;
                        }
                    }
                    catchupSw.Stop();

                    _logger.LogInformation("Full CatchupAsync took {Elapsed} ms", catchupSw.ElapsedMilliseconds);
                    // The record whose InternalName equals the share's SharedVirtualFileId is the
                    // shared item itself. Its first match is removed so it is neither stored nor
                    // given a placeholder as a child.
                    var sharedVirtualFileDto = virtualFiles.FirstOrDefault(x => x.InternalName == share.SharedVirtualFileId);

                    if (sharedVirtualFileDto is not null)
                    {
                        virtualFiles.Remove(sharedVirtualFileDto);
                    }

                    // Records flagged Deleted become deletions, and all others become upserts.
                    virtualFilesToDelete = _mapper.Map<List<VirtualFile>>(virtualFiles.Where(v => v.Deleted));

                    virtualFilesToUpsert.AddRange(_mapper.Map<List<VirtualFile>>(virtualFiles.Where(v => !v.Deleted)));

                    if (request.SyncLocalVirtualFiles)
                    {
                        // Local records absent from the catchup, matched by InternalName against
                        // the local Id, are also passed through the upsert pass so their
                        // placeholders and state get rechecked.
                        virtualFilesToUpsert.AddRange(localVirtualFiles.Where(l => !virtualFiles.Any(c => c.InternalName == l.Id)));
                    }

                    // Records that name themselves as their own parent are dropped from both lists
                    // before any work.
                    virtualFilesToUpsert = virtualFilesToUpsert.Where(v => v.Id != v.ParentId).ToList();
                    virtualFilesToDelete = virtualFilesToDelete.Where(v => v.Id != v.ParentId).ToList();

                    // Only deletions that already exist locally are acted on. A deletion for a
                    // record never stored here is ignored.
                    var virtualFilesLocalToDelete = localVirtualFiles.Where(lv => virtualFilesToDelete.Any(v=>v.Id == lv.Id)).ToList();

                    if (virtualFilesLocalToDelete.Count() > 0)
                    {
                        var deleteSw = Stopwatch.StartNew();
                        await DeleteExistingVirtualFiles(virtualFilesLocalToDelete, share.Id);
                        deleteSw.Stop();
                    }

                    // Upserts are grouped by depth and applied shallowest first. Parents are then
                    // stored and their folders exist before children need them, because
                    // CreatePlaceholder fails when the parent directory is missing.
                    if (virtualFilesToUpsert.Count() > 0)
                    {
                        var deleteSw = Stopwatch.StartNew();

                        var groupedVirtualFilesByDepth = virtualFileHelperResolver.GroupVirtualFilesByDepth(virtualFilesToUpsert);

                        var virtualFilesGroupedByDepthSorted = groupedVirtualFilesByDepth.Keys.OrderBy(d => d);

                        foreach (var depth in virtualFilesGroupedByDepthSorted)
                        {
                            var virtualFilesToBeUpsesrted = groupedVirtualFilesByDepth[depth];

                            // The result is indexed by every requested Id below, with null meaning
                            // "not stored yet", so it must hold a key for each Id.
                            var virtualFilesFromDB = await _virtualFileRepository.GetVirtualFilesByIds(virtualFilesToBeUpsesrted.Select(x => x.Id).ToList());

                            var virtualFilesForCreate = virtualFilesToBeUpsesrted.Where(vf => virtualFilesFromDB[vf.Id] is null).ToList();

                            foreach (var virtualFileForCreate in virtualFilesForCreate)
                            {
                                // New records in a subshare are assigned to that subshare's Id
                                // before they are inserted.
                                if (isSubshare)
                                {
                                    virtualFileForCreate.ShareId = share.Id;
                                }
                            }

                            var virtualFilesForUpdate = virtualFilesToBeUpsesrted.Where(vf => virtualFilesFromDB[vf.Id] is not null).ToList();

                            if (virtualFilesForCreate.Count() > 0)
                            {
                                await AddVirtualFilesAndCreatePlaceHolders(virtualFilesForCreate, share);
                            }

                            // Reloaded after inserts so path resolution in the updates sees
                            // records created at this and earlier depths.
                            var virtualFilesFromStorage = await _virtualFileRepository.GetVirtualFilesFromSubSharesAndShareByParentShareId(share.Id);
                            var virtualFilesDict = virtualFilesFromStorage.ToDictionary(v => v.Id);

                            // Existing records are updated at most two at a time.
                            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 2 };

                            await Parallel.ForEachAsync(virtualFilesForUpdate, parallelOptions, async (virtualFile, _) =>
                            {
                                var swFile = Stopwatch.StartNew();
                                // The public name is normalized to Unicode form C and has trailing
                                // whitespace removed before it is compared with the stored record
                                // and used in paths.
                                virtualFile.PublicName = virtualFile.PublicName.Normalize(NormalizationForm.FormC).TrimEnd();
                                var uploadSw = Stopwatch.StartNew();

                                // Records with no stored counterpart are skipped; only those with
                                // a non-null stored row reach this list.
                                if (!virtualFilesFromDB.TryGetValue(virtualFile.Id, out var virtualFileFromDb))
                                {
                                    return;
                                }
                                await UpdateVirtualFile(virtualFile, virtualFileFromDb, share, isSubshare,virtualFilesDict);
                            });
                        }
                        deleteSw.Stop();
                    }

                    // The stored tick becomes the server's ShareTick, not the last page's
                    // LargestTick. It is saved only after deletes and upserts for this share have
                    // finished without throwing.
                    share.LastAppliedTick = catchup.ShareTick;

                    await _shareRepository.UpdateShareLastAppliedTick(share.Id, share.LastAppliedTick);
                    await _shareRepository.SetInitialSyncCompletedAsync(share.Id);

                    // A newly added share publishes an Add usage action. Otherwise a usage
                    // recalculation is requested with debounce left enabled.
                    if (request.AddNewShare)
                    {
                        await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                        {
                            ShareId = share.Id,
                            Action = ShareActionType.Add
                        });
                    }
                    else
                    {
                        await _mediator.Publish(new ShareDiskUsageUpdatedNotification
                        {
                            ShareId = share.Id,
                            IgnoreDebounce = false,
                            IsNeedRecalculation = true
                        });
                    }
                    shareSw.Stop();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message);

                    await _mediator.Send(new ShowNotificationCommand
                    {
                        Notification = new Error("Error", "l_syncronizing", "l_ShareView")
                    }, cancellationToken);
                }
            }
        }
        // Shown once after the loop, even when some shares failed and already showed an error
        // toast.
        if (request.ShowNotification)
        {
            await _mediator.Send(new ShowNotificationCommand
            {
                Notification = new Success("l_syncronizing", "l_FolderView")
            });
        }

        globalSw.Stop();

        _logger.LogInformation("All virtualFiles synchronized in {Elapsed} ms", globalSw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Removes placeholders and database rows for deleted records. Records are processed in the
    /// reverse of the helper's hierarchy sort.
    /// </summary>
    private async Task DeleteExistingVirtualFiles(List<VirtualFile> virtualFilesToDeleteFromDb, string shareId)
    {
        var virtualFilesHelperResolver = new VirtualFilesHelperResolver();
        var virtualFilesToDeleteSorted = virtualFilesHelperResolver.SortVirtualFilesByHierarchy(virtualFilesToDeleteFromDb);
        virtualFilesToDeleteSorted.Reverse();

        // The dictionary is built before any row is deleted, so the paths of items being removed
        // still resolve through their stored parents.
        var virtualFilesToHaveParent = await _virtualFileRepository.GetVirtualFilesFromSubSharesAndShareByParentShareId(shareId);
        var virtualFilesDict = virtualFilesToHaveParent.ToDictionary(v => v.Id);

        var sharesDict = SharesFromDb.ToDictionary(s => s.Id);

        foreach (var virtualFile in virtualFilesToDeleteSorted)
        {
            try
            {
                // One record can map to several paths. Placeholders are removed at every non-empty
                // one.
                var paths = virtualFilesHelperResolver.GetPaths(virtualFile, virtualFilesDict, sharesDict);

                foreach (var path in paths)
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        var fullPath = Path.Combine(_localRootFolder, path);
                        await _mediator.Send(new DeletePlaceholderByPathCommand { Path = fullPath });
                    }
                }
            }
            catch (Exception ex) 
            {
                _logger.LogError("Exception occurred while deleting virtual file placeholder. " + virtualFile.Id + " - " + ex.Message);
                // If placeholder removal throws, the database row for this record is kept and the
                // loop moves to the next record.
                continue;
            }
            try
            {
                // A failed row delete is logged and does not stop the remaining records.
                await _virtualFileRepository.DeletePermanentlyVirtualFileById(virtualFile.Id);
            }
            catch (Exception ex) 
            {
                _logger.LogError("Exception occurred while deleting virtual file. " + virtualFile.Id + " - " + ex.Message);
            }

        }
    }

    /// <summary>
    /// Reconciles one stored record with its incoming version. It fixes up the subshare parent,
    /// drops a stale-sized file, writes changes, moves or recreates the placeholder, applies unlock
    /// permissions, and then makes sure a placeholder exists at the final path. If that fails, the
    /// local row is deleted.
    /// </summary>
    private async Task UpdateVirtualFile(VirtualFile virtualFile, VirtualFile virtualFileFromDb, Share share, bool isSubshare, Dictionary<string, VirtualFile> virtualFilesDict)
    {
        var fileSw = Stopwatch.StartNew();
       
        string oldPath =string.Empty;
        string fullOldPath = string.Empty;

        string newPath = string.Empty;
        string fullNewPath = string.Empty;

        var virtualFilesHelperResolver = new VirtualFilesHelperResolver();
        var sharesDict = SharesFromDb.ToDictionary(s => s.Id);
        if (isSubshare)
        {
            // In a subshare, when the incoming or stored parent is the shared item of some share,
            // the parent becomes that share's Id so the path resolves under the share node.
            var subShareForVirtualFile = SharesFromDb.FirstOrDefault(x => x.SharedVirtualFileId == virtualFile.ParentId || x.SharedVirtualFileId == virtualFileFromDb.ParentId);
            if (subShareForVirtualFile is not null)
            {
                virtualFile.ParentId = subShareForVirtualFile.Id;
            }
        }
     
        // The old path comes from the stored record before anything is written.
        oldPath = virtualFilesHelperResolver.GetPath(virtualFileFromDb, virtualFilesDict, sharesDict, isSubshare);
        
        // Set to null when no path resolves. File.Exists then returns false, which keeps the size
        // check and the later deletes from running.
        fullOldPath = string.IsNullOrEmpty(oldPath) ? null : Path.Combine(_localRootFolder, oldPath);

        bool isExistFileOnOldPath = File.Exists(fullOldPath);

        // When a file exists at the old path and its length differs from EndOfFile, its
        // placeholder is deleted so it is rebuilt from new metadata. Example: 1024 bytes on disk
        // and EndOfFile 2048 means delete, and the flag is cleared so the version check below does
        // not delete it a second time.
        if (!string.IsNullOrEmpty(fullOldPath) & isExistFileOnOldPath)
        {
            var fileInfo = new FileInfo(fullOldPath);
            if (fileInfo is not null)
            {
                long fileSize = fileInfo.Length;
                if (virtualFile.EndOfFile != fileSize)
                {
                    if (File.Exists(fullOldPath))
                    {
                        await _mediator.Send(new DeletePlaceholderByPathCommand { Path = fullOldPath });
                        isExistFileOnOldPath=false;
                    }
                }
            }
        }

        // Writes happen when any property other than Share and ShareId differs, or when the
        // record's ShareId is not the share being synced.
        if (!PropertiesHelper.AreEqual(virtualFileFromDb, virtualFile, new List<string> { nameof(VirtualFile.Share), nameof(VirtualFile.ShareId) })
            || share.Id != virtualFile.ShareId)
        {
            try
            {
                // The lock flag and version are captured before the write, because
                // virtualFileFromDb is reloaded afterwards.
                bool oldVirtualFileLocked = virtualFileFromDb.IsLocked;
                var oldVersion = virtualFileFromDb.VersionId;

                if (isSubshare)
                {
                    await _virtualFileRepository.UpdateVirtualFileShare(virtualFileFromDb.Id, share.Id);
                }
              
                await _virtualFileRepository.UpdateVirtualFile(virtualFile);
             
                // The incoming object replaces the dictionary entry so the new path reflects a
                // changed name or parent.
                virtualFileFromDb = await _virtualFileRepository.GetVirtualFileById(virtualFile.Id, false);
                virtualFilesDict[virtualFile.Id] = virtualFile;

                newPath = virtualFilesHelperResolver.GetPath(virtualFile, virtualFilesDict, sharesDict, isSubshare);

                fullNewPath = string.IsNullOrEmpty(newPath) ? null : Path.Combine(_localRootFolder, newPath);

                var newVersion = virtualFile.VersionId;
                // A version change removes the existing file placeholder. CreatePlaceholder below
                // then builds it again at the final path.
                if (oldVersion != newVersion)
                {
                   
                    if (isExistFileOnOldPath)
                    {
                        await _mediator.Send(new DeletePlaceholderByPathCommand { Path = fullOldPath });
                    }
                }

                // A move is sent only when both paths are known and they differ.
                if (fullNewPath is not null && fullOldPath != fullNewPath)
                {
                    if (!string.IsNullOrEmpty(fullOldPath))
                    {
                        await _mediator.Send(new MovePlaceholderCommand { NewPathInSyncRoot = newPath, OldPathInSyncRoot = oldPath });
                    }
                }

                // Runs only on a locked-to-unlocked transition. Permissions come from the share
                // and company association types and whether the current user held the lock, and
                // they propagate for Write or Owner shares. A failure returns before any
                // placeholder is created.
                if (oldVirtualFileLocked && !virtualFile.IsLocked)
                {
                    try
                    {
                        var Permissions = _lockOrUnlockService.GetFilePermissions(share.ShareAssociationType, share.Company.AssociationType, virtualFile.LockedBy == _userId);

                        var propagateFromPermissionsToPath = share.ShareAssociationType is ShareAssociationType.Write or ShareAssociationType.Owner;

                        await _fileAccessService.UpdateVirtualFileAccess(fullNewPath, virtualFile.IsLocked, Permissions, propagateFromPermissionsToPath);

                        var failed = await _sessionEventRepository.CheckIfFailedByMessage(Path.GetRelativePath(_localRootFolder, fullNewPath));

                        await new CustomStateProvider().SetItemStatesAsync(fullNewPath, virtualFile.IsLocked, failed);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Exception occurred while updating virtual file access - " + virtualFile.Id + ". " + ex.Message);
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("Exception occurred while updatig virtual file - " + virtualFile.Id + ". " + ex.Message);
                return;
            }
        }

        // The new path is used when one was computed; otherwise the old path is used. It may be
        // null, in which case CreatePlaceholder fails.
        var fullFinalpath = !string.IsNullOrEmpty(fullNewPath) ? fullNewPath : fullOldPath;

        VirtualFile virtualFileToCreatePlaceholder;
        // The reloaded stored record is preferred as the placeholder source, with the incoming
        // object as the fallback.
        if (virtualFileFromDb is not null)
        {
            virtualFileToCreatePlaceholder = virtualFileFromDb;
        }
        else
        {
            virtualFileToCreatePlaceholder = virtualFile;
        }
        // When no placeholder can be made, the local row is removed permanently.
        if (!await CreatePlaceholder(virtualFileToCreatePlaceholder, fullFinalpath))
        {
            try
            {
                var oldVersion = virtualFile.Id;
                await _virtualFileRepository.DeletePermanentlyVirtualFileById(virtualFile.Id);
                _logger.LogInformation("Virtual file with Id: {Id} has been deleted from local DB bacause place holder can not be create", oldVersion);
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception occurred while deleting virtual file without parent - " + virtualFile.Id + ". " + ex.Message);
                return;
            }
        }
        else
        {
            try
            {
                if (fullFinalpath is not null)
                {
                    var failed = await _sessionEventRepository.CheckIfFailedByMessage(Path.GetRelativePath(_localRootFolder, fullFinalpath));

                    await new CustomStateProvider().SetItemStatesAsync(fullFinalpath, virtualFile.IsLocked, failed);

                    // Items in a share of Read association type, or locked by another user, are
                    // made read-only. This replaces all of the file's other attributes.
                    if (share.ShareAssociationType is ShareAssociationType.Read || (virtualFile.IsLocked && virtualFile.LockedBy != _userId))
                    {
                        if (File.Exists(fullFinalpath))
                        {
                            var fileInfo = new FileInfo(fullFinalpath);
                            fileInfo.Attributes = FileAttributes.ReadOnly;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception occurred while updating virtual file access - " + virtualFile.Id + ". " + ex.Message);
                return;
            }
            // Hydration is requested after every successful update, without checking SyncStarted
            // as the insert path does.
            await _mediator.Send(new HydrateIfSyncStartedCommand { Id = virtualFile.Id });
        }
      
        fileSw.Stop();
        // Updates slower than 100 ms are logged as warnings.
        if (fileSw.ElapsedMilliseconds >100)
        {
            _logger.LogWarning("Update {FileId} took {Elapsed} ms",
            virtualFile.Id, fileSw.ElapsedMilliseconds);
        }
    }

    /// <summary>
    /// Returns true when an item of the matching kind already exists at the path, after syncing it
    /// with the record, or when CfCreatePlaceholders succeeds in the parent directory. Returns
    /// false when the parent folder is missing, the call reports failure, or anything throws. A
    /// file record only checks File.Exists, so a directory at that path does not count as existing.
    /// </summary>
    private async Task<bool> CreatePlaceholder(VirtualFile virtualFile, string fullPath)
    {
        try
        {
            if (virtualFile.IsFile)
            {
                if (File.Exists(fullPath))
                {
                    _logger.LogInformation("File " + virtualFile.Id + " already exists in syncRoot");
                    await _cloudDriveManager.SyncPlaceholder(fullPath, virtualFile.Id);
                    return true;
                }

            }
            else
            {
                if (Directory.Exists(fullPath))
                {
                    _logger.LogInformation("Folder " + virtualFile.Id + " already exists in syncRoot");
                    await _cloudDriveManager.SyncPlaceholder(fullPath, virtualFile.Id);
                    return true;
                }
            }
            var placeholderFile = _mapper.Map<Placeholder>(virtualFile);
            // The one-entry list is disposed when the method returns, after the native call has
            // used the array.
            using var placeholders = new SafePlaceHolderList { CloudDriveHelper.CreatePlaceholderInfo(placeholderFile) };
            var virtualPlaceHolders = placeholders.ToArray();

            // The parent folder has surrounding whitespace trimmed. A path with no parent yields
            // null, Directory.Exists returns false, and the method reports failure.
            var folderToCreatePlaceholder = Path.GetDirectoryName(fullPath)?.TrimEnd().TrimStart();
            if (Directory.Exists(folderToCreatePlaceholder))
            {
                var hytationResult = Vanara.PInvoke.CldApi.CfCreatePlaceholders(folderToCreatePlaceholder, virtualPlaceHolders, (uint)virtualPlaceHolders.Length, Vanara.PInvoke.CldApi.CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE, out var entriesProcessed);
                if (!hytationResult.Succeeded)
                {
                    _logger.LogError($"Failed to create placeholder for {virtualFile.Id}, {hytationResult.Code}");
                    return false;
                }

                return true;

            }
            else
            {
                _logger.LogError("Folder path doesn't exist " + folderToCreatePlaceholder + " - Failed to create placeholder for " + virtualFile.Id);
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Exception occurred while creating placeholder for virtual file - " + virtualFile?.Id + ". " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Inserts the new records in batches of 100, so 250 records means inserts of 100, 100 and 50.
    /// It then resolves every path for each record and creates a placeholder at each one, deleting
    /// records that got none.
    /// </summary>
    private async Task AddVirtualFilesAndCreatePlaceHolders(List<VirtualFile> virtualFiles, Share share)
    {
        const int batchSize = 100; 
        var total = virtualFiles.Count;
        for (int i = 0; i < total; i += batchSize)
        {
            var batch = virtualFiles.Skip(i).Take(batchSize).ToList();
            await _virtualFileRepository.AddVirtualFiles(batch);
        }
        // All stored records of the share are reloaded so paths resolve through parents inserted
        // at earlier depths and in this batch.
        var virtualFilesAdded = await _virtualFileRepository.GetVirtualFilesByShareId(share.Id);
        var virtualFilesDict = virtualFilesAdded.ToDictionary(v => v.Id);
        var sharesDict = SharesFromDb.ToDictionary(s => s.Id);
        var virtualFileHelperResolver = new VirtualFilesHelperResolver();
        foreach (var virtualFile in virtualFiles)
        {
            var fileSw = Stopwatch.StartNew();
            var paths = virtualFileHelperResolver.GetPaths(virtualFile, virtualFilesDict, sharesDict);
            if (paths is not null)
            {
                // The flag turns true as soon as any path gets a placeholder. If it stays false,
                // the row is deleted below.
                bool isNotCreated = false;
                foreach (var path in paths)
                {
                    var fullPath = Path.Combine(_localRootFolder, path);

                    bool succeeded = await CreatePlaceholder(virtualFile, fullPath);
                    isNotCreated = isNotCreated || succeeded;

                    if (succeeded)
                    {
                        try
                        {
                            if (fullPath is not null)
                            {
                                var failed = await _sessionEventRepository.CheckIfFailedByMessage(Path.GetRelativePath(_localRootFolder, fullPath));

                                // Custom state is applied only when the item is locked or has a
                                // failed session event.
                                if (virtualFile.IsLocked || failed)
                                {
                                    await new CustomStateProvider().SetItemStatesAsync(fullPath, virtualFile.IsLocked, failed);
                                }

                                if (share.ShareAssociationType == ShareAssociationType.Read || (virtualFile.IsLocked && virtualFile.LockedBy != _userId))
                                {
                                    var fileInfo = new FileInfo(fullPath);
                                    fileInfo.Attributes = FileAttributes.ReadOnly;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("Exception occurred while updating virtual file access - " + virtualFile.Id + ". " + ex.Message);
                            // An exception here returns from the whole method, so later records in
                            // the list get no placeholders in this run.
                            return;
                        }
                        // Hydration is requested only for records that already had sync started.
                        if (virtualFile.SyncStarted)
                        {
                            await _mediator.Send(new HydrateIfSyncStartedCommand { Id = virtualFile.Id });
                        }
                    }
                }
                if(!isNotCreated)
                {
                    try
                    {
                        await _virtualFileRepository.DeletePermanentlyVirtualFileById(virtualFile.Id);
                    }
                    catch (Exception ex) 
                    { 
                        _logger.LogError("Exception occurred while deleting virtual file without parent - " + virtualFile.Id+". "+ex.Message);
                        return;
                    }

                }
                
                fileSw.Stop();
                // Inserts slower than 50 ms are logged as warnings.
                if (fileSw.ElapsedMilliseconds > 50)
                {
                    _logger.LogWarning("Insert {FileId} took {Elapsed} ms",
                    virtualFile.Id, fileSw.ElapsedMilliseconds);
                }
            }
        }
    }
}
