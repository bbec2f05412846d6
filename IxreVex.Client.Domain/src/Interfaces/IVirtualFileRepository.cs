/*
 * Declares asynchronous storage for VirtualFile entities: lookups by id, path, parent, share or
 * local virtual file id, single and bulk adds, updates, permanent deletes, path resolution,
 * locking and sync-state toggling. Several list queries return nullable lists, so callers must
 * handle null as well as empty results.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Domain.Interfaces;

public interface IVirtualFileRepository
{
    Task<List<VirtualFile>?> GetAllFiles();
    Task<List<VirtualFile>?> GetAllFilesNotInSyncStartedState();
    Task SyncVirtualFilesByParentId(IEnumerable<VirtualFile>? virtualFiles, string parentId);
    Task<List<VirtualFile>?> GetVirtualFilesByParentId(string parentId);
    Task<List<VirtualFile>?> GetVirtualFilesByShareId(string shareId);
    Task<List<VirtualFile>> GetLockedVirtualFilesByShareId(string shareId);
    Task<VirtualFile?> GetVirtualFileById(string id, bool ignoreAutoIncludes = false);
    Task<VirtualFile?> GetVirtualFileByPath(string path);
    Task AddVirtualFile(VirtualFile virtualFile);
    Task AddVirtualFiles(List<VirtualFile?> virtualFiles);
    Task<bool> UpdateVirtualFile(VirtualFile virtualFile);
    /// <summary>
    /// Takes the entity already read from the database together with the incoming values, where
    /// UpdateVirtualFile takes only one entity.
    /// </summary>
    Task<bool> UpdateVirtualFileWithoutSave(VirtualFile virtualFileFromDb, VirtualFile virtualFile);
    Task<bool> UpdateVirtualFileShare(string virtualFileId, string shareId);
    Task<bool> DeletePermanentlyVirtualFileById(string id);
    Task DeletePermanentlyVirtualFiles(List<VirtualFile> virtualFiles);
    /// <summary>
    /// Returns a nullable list of paths, while GetPath below returns one nullable path and has an
    /// InSubShare flag that defaults to false.
    /// </summary>
    Task<List<string>?> GetPaths(string virtualFileId);
    Task<string?> GetPath(string virtualFileId, bool InSubShare = false);
    Task<VirtualFile?> GetVirtualFileByLocalVirtualFileId(string localVirtualFileId);
    Task<bool> ToggleSyncStarted(string id);
    /// <summary>
    /// Takes a list of ids and returns a dictionary with string keys.
    /// </summary>
    Task<Dictionary<string, VirtualFile>> GetVirtualFilesByIds(List<string> virtualFileIds);
    /// <summary>
    /// The cancellation token has no default here, so every caller must pass one.
    /// </summary>
    Task<bool> HasLockedDescendant(string parentId, string userId, CancellationToken cancellationToken);
    Task<List<string>?> GetParentIdsAsync(string id);
    Task<List<VirtualFile>?> GetVirtualFilesFromSubSharesAndShareByParentShareId(string shareId);
    Task<bool> LockOrUnlockVirtualFile(string virtualFileId, bool isLocked);
    /// <summary>
    /// Takes a temporary id alongside the final virtual file id.
    /// </summary>
    Task UpdateVirtualFilesWithTemporarlyId(string tempId, string virtualFileId);
    Task UpdateVirtualFileName(string virtualFileId, string publicName);
}
