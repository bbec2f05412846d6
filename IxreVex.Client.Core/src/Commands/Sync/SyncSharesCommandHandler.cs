/*
 * Reconciles the local share records and their folders under the cloud drive root with the shares
 * the server reports for each of the user's domains. Handle fetches server shares per domain,
 * carries pending local names over, maps them to entities, and splits them into adds, deletes and
 * updates by comparing ids with the local repository. Local shares from domains whose fetch failed
 * are kept rather than deleted. After the database and folders change, read-only attributes are
 * adjusted for shares whose access crossed the Read boundary, each share's placeholder is synced,
 * and SharesSyncedNotification is published. Every folder path is built through TryGetSharePath,
 * which rejects names resolving outside the root.
 */
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Models.Toasts;
using System.IO;
using AutoMapper;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.CloudDriveManage.Interfaces;
using Vanara.PInvoke;

namespace IxreVex.Client.Core.Controls.Commands.Sync;

/// <summary>
/// MediatR handler for SyncSharesCommand; all state lives in the injected services, and each Handle
/// call works only on its own local lists.
/// </summary>
public class SyncSharesCommandHandler : IRequestHandler<SyncSharesCommand>
{
    private readonly IShareRepository _shareRepository;
    private readonly IVirtualFileRepository _virtualFileRepository;
    private readonly IMapper _mapper;
    private readonly IClientGatewayService _clientGatewayService;
    private readonly IAuthenticationService _authenticationService;
    private readonly IConfigService _configService;
    private readonly ILogger<SyncSharesCommandHandler> _logger;
    private readonly IMediator _mediator;
    private readonly ICloudDriveManager _cloudDriveManager;

    public SyncSharesCommandHandler(IShareRepository shareRepository, IVirtualFileRepository virtualFileRepository,
        IMapper mapper, IClientGatewayService clientGatewayService, IAuthenticationService authenticationService,
        IConfigService configService, ILogger<SyncSharesCommandHandler> logger, IMediator mediator,
        ICloudDriveManager cloudDriveManager)
    {
        _shareRepository = shareRepository;
        _mapper = mapper;
        _clientGatewayService = clientGatewayService;
        _authenticationService = authenticationService;
        _configService = configService;
        _virtualFileRepository = virtualFileRepository;
        _logger = logger;
        _mediator = mediator;
        _cloudDriveManager = cloudDriveManager;
    }

    #region Command Handler

    public async Task Handle(SyncSharesCommand request, CancellationToken cancellationToken)
    {
        string userId = await _authenticationService.GetUserId();

        // Filled by GetSharesForAllDomains with each domain whose fetch returned null or threw, so
        // shares of that domain are protected from deletion below.
        var failedDomains = new List<string>();
        var shares = await GetSharesForAllDomains(userId, cancellationToken, failedDomains);

        _logger.LogInformation($"SyncSharesCommandHandler: Found {shares.Count()} shares to sync.");

        var localShares = await _shareRepository.GetShares();
        // For a failed domain, a share missing from the server list only means nothing was
        // fetched, so these local shares are left out of the delete set.
        var localSharesFromFailed = localShares.Where(ls => failedDomains.Contains(ls.Domain)).ToList();
        var localShareIds = new HashSet<string>(localShares.Select(ls => ls.Id));
        
        //Updating local share names for cases where local share name has been changed but not synced with the server, for example user has renamed the share but server is unreachable
        foreach (var localShare in localShares.Where(s => !string.IsNullOrEmpty(s.LocalName)))
        {
            // Only shares the server returned are touched; a locally renamed share the server no
            // longer lists is not changed here.
            var userShare = shares.FirstOrDefault(s => s.Id == localShare.Id);
            if (userShare != null)
            {
                // Both fields take the local Name, so the mapped entity matches the database row
                // and UpdateShares sees no name change and moves no folder for it.
                userShare.Name = localShare.Name;
                userShare.LocalName = localShare.Name;
            }
        }
        
        // Runs on the server DTOs before mapping, so whatever names it settles on are the names
        // used for folder paths below.
        await _shareRepository.RenameDuplicates(shares);
        
        // A null mapping result becomes an empty list, so with no server shares every later set is
        // empty and only deletions can happen.
        var sharesToSync = _mapper.Map<List<Share>>(shares)?? new List<Share>();
        
        // A child whose parent id is not among the returned shares is detached: the id moves to
        // ParentShareWithNoAccessId and both parent links are cleared. AddNewShares links it back
        // once that parent arrives as a new share.
        sharesToSync.Where(s => s.ParentShareId != null && !shares.Any(x => x.Id == s.ParentShareId)).ToList().ForEach(s =>
        {
            s.ParentShareWithNoAccessId = s.ParentShareId;
            s.ParentShareId = null;
            s.ParentShare = null;
        });
        
        var syncShareIds = new HashSet<string>(sharesToSync.Select(s => s.Id));
        var localSharesFromFailedIds = new HashSet<string>(localSharesFromFailed.Select(s => s.Id));
        
        // Example: local A, B, C and server A, D, with C's domain failed, gives add D, delete B,
        // keep C untouched and update A.
        var sharesToAdd = sharesToSync.Where(s => !localShareIds.Contains(s.Id)).ToList();
        if (sharesToAdd.Count() > 0)
        {
            await AddNewShares(sharesToAdd, cancellationToken);
        }

        // Shares are deleted only when absent from the server list and not from a failed domain.
        var sharesToDelete = localShares.Where(ls => !syncShareIds.Contains(ls.Id) && !localSharesFromFailedIds.Contains(ls.Id)).ToList();
        if (sharesToDelete.Count() > 0)
        {
             await DeleteShares(sharesToDelete, cancellationToken);
        }
        
        var sharesToAddIds = new HashSet<string>(sharesToAdd.Select(sa => sa.Id));
        var sharesToDeleteIds = new HashSet<string>(sharesToDelete.Select(sd => sd.Id));
        
        // Ids in the delete set all come from outside syncShareIds, so this is effectively every
        // server share that already exists locally.
        var sharesToUpdate = sharesToSync.Where(s => !sharesToAddIds.Contains(s.Id) && !sharesToDeleteIds.Contains(s.Id)).ToList();
        
        await UpdateShares(sharesToUpdate, request.MarkAllSharesForScan, request.ForceSyncVirtualFile, cancellationToken);

        // localShares was read before any add or update, so it still holds the old association
        // types that CheckShareAcls compares against.
        await CheckShareAcls(localShares, sharesToSync, userId);

        // Includes shares just added; names that TryGetSharePath rejects are skipped rather than
        // synced at a path outside the root.
        foreach (var share in sharesToSync)
        {
            if (!TryGetSharePath(share.Name, out var path))
                continue;
            await _cloudDriveManager.SyncPlaceholder(path);
        }

        await _mediator.Publish(new SharesSyncedNotification(), cancellationToken);
    }

    /// <summary>
    /// Combines root and name, normalizes both, and accepts only a non-empty name whose relative
    /// path is a proper descendant of the root. Example with root C:\Drive: "Team" gives relative
    /// "Team" and true; "..\Other" gives "..\Other" and false; "C:\X" makes Path.Combine return the
    /// name itself, relative "..\X", false. The out path is set even when false is returned.
    /// </summary>
    private bool TryGetSharePath(string shareName, out string path)
    {
        var root = _configService.CloudDriveContext.LocalRootFolder ?? string.Empty;
        path = Path.Combine(root, shareName ?? string.Empty);
        try
        {
            // An empty root is resolved as the current directory so GetFullPath gets a usable
            // argument.
            var rootFull = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
            var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            var relative = Path.GetRelativePath(rootFull, full);
            if (!string.IsNullOrEmpty(shareName) && relative != "." && relative != ".."
                && !relative.StartsWith(".." + Path.DirectorySeparatorChar)
                && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar)
                && !Path.IsPathRooted(relative))
                return true;
        }
        catch (Exception)
        {
        }

        // Reached both for a rejected name and for any exception thrown while resolving the paths.
        _logger.LogWarning("SyncSharesCommandHandler: Share name does not resolve to a folder inside the root folder: {ShareName}", shareName);
        return false;
    }

    /// <summary>
    /// With no folder at oldPath this only logs and returns, so the caller still updates the row;
    /// an exception from Directory.Move propagates to the caller's catch instead, and the row is
    /// not updated.
    /// </summary>
    private void RenameShare(string oldPath, string newPath)
    {
        if (Directory.Exists(oldPath))
        {
            Directory.Move(oldPath, Path.Combine(Path.GetDirectoryName(oldPath),newPath));
            _logger.LogInformation("Rename share command. Directory renamed successfully: {OldPath} -> {NewPath}",
                    oldPath, newPath);
        }
        else
            _logger.LogWarning("Rename share command. Directory not found at path: {FullPath}", oldPath);
    }

    /// <summary>
    /// Depth first: each subdirectory is emptied, then deleted, then the files at this level go.
    /// The rootPath folder itself is left for the caller to delete, and a missing folder is a
    /// no-op.
    /// </summary>
    private void DeleteFolderContents(string rootPath)
    {
        if (!Directory.Exists(rootPath))
        {
            return;
        }

        string[] subDirectories = Directory.GetDirectories(rootPath);
        foreach (string directory in subDirectories)
        {
            // Recursively delete subdirectories and their contents
            DeleteFolderContents(directory);

            // Delete the empty directory
            try
            {
                // ReadOnly, which SetAttributesRecursive may have set, is cleared first because
                // read-only entries can fail to delete.
                File.SetAttributes(directory, FileAttributes.Normal);
                // The non-recursive Delete needs an empty folder; if an entry inside could not be
                // removed it throws, and the error is logged before the loop moves on.
                Directory.Delete(directory);
            }
            catch (Exception ex)
            {
                _logger.LogError("SyncSharesCommandHandler: Exception occurred while deleting directory  '" + directory + "'. " + ex.Message);
            }
            
        }

        string[] files = Directory.GetFiles(rootPath);
        foreach (string file in files)
        {
            // Delete files
            try
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            catch (Exception ex)
            {
                _logger.LogError("SyncSharesCommandHandler: Exception occurred while deleting directory  '" + file + "'. " + ex.Message);
            }
            
        }
    }

    /// <summary>
    /// Joins the old local rows with the synced shares by id and acts only where the association
    /// type changed.
    /// </summary>
    private async Task CheckShareAcls(List<Share> localShares, List<Share> sharesToSync, string userId)
    {
        var shareWithChange = (from sync in sharesToSync
                              join local in localShares on sync.Id equals local.Id
                              select new { sync, local })
               .Where(x => x.sync.ShareAssociationType != x.local.ShareAssociationType).ToList();

        if (shareWithChange.Count > 0)
        {
            foreach(var item in shareWithChange)
            {
                // Any association other than Read counts as write access. Attributes are
                // rewritten only when the share moves between Read and a non-Read type.
                bool oldCanModigy = item.local.ShareAssociationType != ShareAssociationType.Read;
                bool newCanModify = item.sync.ShareAssociationType != ShareAssociationType.Read;
                if (oldCanModigy != newCanModify)
                {
                    // ReadOnly changed for share item.sync
                    // change readonly attribute for each file/folder in directory
                    if (!TryGetSharePath(item.sync.Name, out var rootPath))
                        continue;
                    // A missing folder skips only this share, so shares later in the list are
                    // still processed in this run.
                    if (!System.IO.Directory.Exists(rootPath))
                        continue;

                    List<string> lockedPaths = new List<string>();
                    // When the share becomes writable, files locked by other users are collected
                    // so they stay read-only while everything else is unlocked.
                    if (newCanModify)
                    {

                        var lockedVirtualFiles = await _virtualFileRepository.GetLockedVirtualFilesByShareId(item.sync.Id);
                        if(lockedVirtualFiles.Count > 0)
                        {
                            foreach(var file in lockedVirtualFiles)
                            {
                                if (file.LockedBy != userId)
                                {
                                    // The subshare flag is passed so the repository can build the
                                    // path relative to the root the way subshare folders are laid
                                    // out.
                                    var path = await _virtualFileRepository.GetPath(file.Id, item.sync.ShareType == ShareType.SubShare);
                                    var fullPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, path);
                                    lockedPaths.Add(fullPath);
                                }

                            }
                        }
                        
                    }

                    // readOnly is the negation of the new access, so a share that became Read
                    // locks every file and folder below its folder.
                    SetAttributesRecursive(rootPath, !newCanModify, lockedPaths);
                }
            }
        }
    }

    /// <summary>
    /// change readonly attribute for each file/folder in directory
    /// </summary>
    /// <param name="rootPath"></param>
    /// <param name="readOnly"></param>
    /// <param name="lockedPaths"></param>
    public static void SetAttributesRecursive(string rootPath, bool readOnly, List<string> lockedPaths)
    {
        foreach (string filePath in Directory.GetFiles(rootPath, "*", SearchOption.AllDirectories))
        {
            try
            {
                var attr = File.GetAttributes(filePath);
                if (readOnly || lockedPaths.Contains(filePath))
                {
                    File.SetAttributes(filePath, attr | FileAttributes.ReadOnly);
                }
                else
                {
                    File.SetAttributes(filePath, attr & ~FileAttributes.ReadOnly);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to set file attribute: {filePath}, Error: {ex.Message}");
            }
        }

        // change folder attributes
        foreach (string folderPath in Directory.GetDirectories(rootPath, "*", SearchOption.AllDirectories))
        {
            try
            {
                var attr = File.GetAttributes(folderPath);
                if (readOnly || lockedPaths.Contains(folderPath))
                {
                    File.SetAttributes(folderPath, attr | FileAttributes.ReadOnly);
                }
                else
                {
                    File.SetAttributes(folderPath, attr & ~FileAttributes.ReadOnly);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to set folder attribute: {folderPath}, Error: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Each domain needs both its share list and its full profile; a null for either, or an
    /// exception, marks the domain failed and contributes no shares, and an exception also shows an
    /// error notification.
    /// </summary>
    private async Task<List<ShareDto>> GetSharesForAllDomains(string userId, CancellationToken cancellationToken, IList<string> failedDomains)
    {
        var userDomains = await _authenticationService.GetUserDomains();
        var shares = new List<ShareDto>();

        foreach (var domain in userDomains)
        {
            _logger.LogInformation("SyncSharesCommandHandler: Sync Shares for domain: "+domain.Domain);

            try
            {
                var userShares = await _clientGatewayService.GetUserSharesAsync(userId, false, domain.Domain);

                if (userShares == null)
                {
                    failedDomains.Add(domain.Domain);
                    continue;
                }

                var clientLogin = await _clientGatewayService.GetFullProfileAsync(domain.Domain);

                if (clientLogin == null || clientLogin.ManagedShares == null)
                {
                    failedDomains.Add(domain.Domain);
                    continue;
                }

                foreach (var userShare in userShares)
                {
                    if (userShare.ShareType == ShareType.SubShare)
                    {
                        // A subshare is skipped when its parent is also in the list and the
                        // parent has any association above Read, or an association at least equal
                        // to the child's.
                        var perentShare = userShares.FirstOrDefault(s => s.Id ==  userShare.ParentShareId);
                        // Association types compare by enum order. Example: parent above Read
                        // skips any child; parent Read skips a Read child; parent Read keeps a
                        // child with a higher type.
                        if (perentShare != null && (perentShare.ShareAssociationType > ShareAssociationType.Read 
                                 || perentShare.ShareAssociationType >= userShare.ShareAssociationType))
                            continue;

                    }

                    // Skipped subshares never get the domain assigned here, so the Domain filter
                    // below drops them unless the server already filled Domain.
                    userShare.Domain = domain.Domain;
                    // ACL and company data come from the profile's managed share with the same id;
                    // with no match the fields become null.
                    userShare.AclToken = clientLogin.ManagedShares.FirstOrDefault(s => s.ShareId == userShare.Id)?.ShareAcl.AclToken;
                    userShare.AclType = clientLogin.ManagedShares.FirstOrDefault(s => s.ShareId == userShare.Id)?.ShareAcl.AclType;
                    userShare.CompanyName = clientLogin.ManagedShares.FirstOrDefault(s => s.ShareId == userShare.Id)?.CompanyName;
                }

                shares.AddRange(userShares.Where(s => !string.IsNullOrEmpty(s.Domain)));
            }
            catch (Exception ex)
            {
                _logger.LogError($"SyncSharesCommandHandler: Exception occurred while processing domain '{domain.Domain}'. {ex.Message}");
                failedDomains.Add(domain.Domain);
                await _mediator.Send(new ShowNotificationCommand()
                {
                    Notification = new Error("Error", domain.Domain, "l_Program_error")
                }, cancellationToken);
                continue;
            }
        }

        return shares;
    }

    private async Task AddNewShares(List<Share> sharesToAdd, CancellationToken cancellationToken)
    {
        // Ordering by ParentShareId puts shares with a null parent id first, so top-level shares
        // are created before subshares.
        foreach (var share in sharesToAdd.OrderBy(r => r.ParentShareId))
        {
            try
            {
                if (!TryGetSharePath(share.Name, out var sharePath))
                    continue;

                // A placeholder is created only when no folder exists yet; an existing folder goes
                // straight to the database step.
                if (!Directory.Exists(sharePath))
                {
                    Placeholder placeholder = _mapper.Map<Placeholder>(share);

                    using (var placeholders = new SafePlaceHolderList
                    {
                        CloudDriveHelper.CreatePlaceholderInfo(placeholder)
                    })
                    {
                        var hr = CldApi.CfCreatePlaceholders(_configService.CloudDriveContext.LocalRootFolder, placeholders.ToArray(),
                            1, CldApi.CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE, out _);

                        if (!hr.Succeeded)
                        {
                            _logger.LogError("Failed to create placeholder for share " + share?.Id);
                            // Any failure code other than 183 returns from the whole method, so
                            // the remaining shares and the link and file-sync loop below are
                            // skipped this pass; with 183 the share still goes on to the database
                            // step.
                            if (hr.Code != 183)
                            {
                                // Log error and return
                                return;
                            }
                        }
                    }
                }

                // An existing row with the same id is not added again.
                var previousShare = await _shareRepository.GetShareById(share?.Id);
                if (previousShare != null)
                {
                    continue;
                }
                await _shareRepository.AddShare(share);

            }
            catch (Exception ex)
            {
                // An exception whose inner message contains that text is skipped without a log or
                // notification.
                if (ex.InnerException?.Message?.Contains("SQLite Error 19") == true)
                    continue;

                _logger.LogError("SyncSharesCommandHandler: Exception occurred while adding share " + share?.Id + ". " + ex.Message);
                await _mediator.Send(new ShowNotificationCommand()
                {
                    Notification = new Error("Error", "NewShareHeader", "l_Program_error")
                }, cancellationToken);
            }
        }

        // Runs for every share in sharesToAdd, including any skipped above, in descending
        // association order.
        foreach (var share in sharesToAdd.OrderByDescending(s => s.ShareAssociationType))
        {
            var childSharesWithNoAccess = await _shareRepository.GetSharesByParentId(share?.Id);
            if (childSharesWithNoAccess.Count > 0)
            {
                foreach (var childShare in childSharesWithNoAccess)
                {
                    // Only children stored with this share as their unreachable parent are
                    // relinked; the whole list is still written back.
                    if (childShare.ParentShareWithNoAccessId == share.Id)
                    {
                        childShare.ParentShareId = share.Id;
                        childShare.ParentShare = share;
                        childShare.ParentShareWithNoAccessId = null;
                    }
                }

                await _shareRepository.UpdateShares(childSharesWithNoAccess);
            }

            // Each new share gets a file sync flagged as a new share, with no cancellation because
            // the user is not waiting on it.
            await _mediator.Send(new SyncVirtualFilesCommand() { ShareId = share.Id, AddNewShare = true }, CancellationToken.None); //no cancel token, no user interaction
        }
    }


    /// <summary>
    /// For each share the folder is removed if it resolves and exists, then its virtual file
    /// records are deleted; share rows are deleted in one call at the end. A folder error skips
    /// only that folder, while a repository error aborts the loop, leaves all rows in place and
    /// shows a notification.
    /// </summary>
    private async Task DeleteShares(List<Share> sharesToDelete, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation($"SyncSharesCommandHandler: Deleting {sharesToDelete.Count()} shares.");

            foreach (var share in sharesToDelete)
            {
                if (TryGetSharePath(share.Name, out var sharePath) && Directory.Exists(sharePath))
                {
                    try
                    {
                        // Backup sender folders have their own attributes reset to Normal first so
                        // they can be removed.
                        if (share.AclType == ACLType.BackupSender)
                        {
                            var fileInfo = new FileInfo(sharePath);
                            fileInfo.Attributes = FileAttributes.Normal;
                        }

                        // Contents are cleared first with attributes reset, then the recursive
                        // Delete removes the folder and anything left.
                        DeleteFolderContents(sharePath);
                        Directory.Delete(sharePath, true);
                        await _mediator.Publish(new ShareDiskUsageUpdatedNotification { ShareId = share.Id, Action = ShareActionType.Remove });
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"SyncSharesCommandHandler: Exception occurred while deleting directory for share '{share.Name}'. {ex.Message}");
                    }
                }
                
                // Virtual file records are removed even when the folder could not be deleted.
                var virtualFiles = await _virtualFileRepository.GetVirtualFilesByShareId(share.Id);
                if(virtualFiles !=null && virtualFiles.Count > 0)
                {
                    await _virtualFileRepository.DeletePermanentlyVirtualFiles(virtualFiles);
                }
            }

            await _shareRepository.DeleteShares(sharesToDelete);
        }
        catch (Exception ex)
        {
            _logger.LogError($"SyncSharesCommandHandler: Exception occurred while deleting shares. {ex.Message}");
            await _mediator.Send(new ShowNotificationCommand()
            {
                Notification = new Error("Error", "l_Delete", "l_Program_error")
            }, cancellationToken);
        }
    }

    /// <summary>
    /// Update candidates all exist locally, so the repository row is expected to be found. A name
    /// change triggers a folder move, and the virtual files are re-synced when needed. An exception
    /// outside the rename block stops the remaining updates and shows one notification.
    /// </summary>
    private async Task UpdateShares(List<Share> sharesToUpdate, bool isNeedScan, bool forceSyncVirtualFile, CancellationToken cancellationToken)
    {
        try
        {
            foreach (var share in sharesToUpdate)
            {
                // The scan flag is only set, never cleared, so a false request keeps the value
                // that came from mapping.
                if (isNeedScan)
                {
                    share.IsNeedScan = true;
                }

                var shareFromDb = await _shareRepository.GetShareById(share.Id);
                var oldPathValid = TryGetSharePath(shareFromDb.Name, out var oldPath);
                var newPathValid = TryGetSharePath(share.Name, out var newPath);

                // On a name change the row is updated only after the folder move succeeds. If the
                // old folder is missing, the row takes a new name that resolves inside the root
                // without moving a folder.
                if (shareFromDb.Name != share.Name)
                {
                    if (oldPathValid && newPathValid && Directory.Exists(oldPath))
                    {
                        try
                        {
                            RenameShare(oldPath, newPath);
                            await _shareRepository.UpdateShare(share);
                            await _mediator.Publish(new ShareDiskUsageUpdatedNotification() { ShareId = share.Id, Action = ShareActionType.Rename, NewName = share.Name });
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError($"SyncSharesCommandHandler: Exception occurred while renaming share - " + share.Id + $"'. {ex.Message}");
                            await _mediator.Send(new ShowNotificationCommand()
                            {
                                Notification = new Error("Error", "l_Rename", "l_ShareView")
                            }, cancellationToken);
                        }
                    }
                    else if (newPathValid && (!oldPathValid || !Directory.Exists(oldPath)))
                    {
                        // Nothing is moved; the row simply takes the new name. When the new name
                        // does not resolve inside the root, neither branch runs and the row keeps
                        // its old name this run.
                        await _shareRepository.UpdateShare(share);
                        await _mediator.Publish(new ShareDiskUsageUpdatedNotification() { ShareId = share.Id, Action = ShareActionType.Rename, NewName = share.Name });
                    }
                }
                else
                    await _shareRepository.UpdateShare(share);

                // Files are re-synced when the server tick differs from the last applied tick, for
                // subshares always, or when forced.
                if ((shareFromDb.LastAppliedTick != share.Tick || share.ShareType == ShareType.SubShare) || forceSyncVirtualFile)
                    await _mediator.Send(new SyncVirtualFilesCommand() 
                    { ShareId = share.Id, SyncLocalVirtualFiles = forceSyncVirtualFile},
                     CancellationToken.None); //no cancel token, no user interaction
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"SyncSharesCommandHandler: Exception occurred while updating shares. {ex.Message}");
            await _mediator.Send(new ShowNotificationCommand()
            {
                Notification = new Error("Error", "l_ButtonUpdate", "l_ShareView")
            }, cancellationToken);
        }
    }
    #endregion
}
