/*
 * Maps virtual files and folders to and from the database, with a separate service scope and
 * context for each public call. Items form a tree through ParentId: a top-level item's ParentId is
 * its share's id, and a sub-share is linked to its root folder through SharedVirtualFileId. Path
 * lookups walk this tree downwards by name, and path building walks it upwards by id. SyncStarted
 * is taken from the parent or share when an item is added, and ToggleSyncStarted pushes it down to
 * descendant folders. The path helpers and the descendant walk run against the caller's context,
 * and the results of lookups leave with the caller after that scope is disposed.
 */
using Microsoft.EntityFrameworkCore;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Data;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Domain.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Domain.Repositories
{
    public class VirtualFileRepository : BaseRepository, IVirtualFileRepository
    {
        /// <summary>
        /// Each public method creates its own scope, so no context or tracked entity is shared
        /// between calls.
        /// </summary>
        private readonly IServiceScopeFactory _scopeFactory;
        public VirtualFileRepository(IServiceScopeFactory scopeFactory) 
        {
            _scopeFactory = scopeFactory;
        }

        public async Task<List<VirtualFile>> GetAllFiles()
        {
            using var scope = _scopeFactory.CreateScope();
            // Share is loaded with each item so callers can read share data after the scope, and
            // its context, are gone.
            return await GetDbContext(scope).VirtualFiles.Include(v => v.Share).ToListAsync();
        }

        public async Task<List<VirtualFile>> GetAllFilesNotInSyncStartedState()
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);
            // Only entries with IsFile set are candidates, and their shares are loaded for the
            // SyncStarted check below.
            var virtualFiles = await _applicationDbContext.VirtualFiles.Include(v=>v.Share).Where(v => v.IsFile).ToListAsync();

            // Items placed directly under their share have ParentId equal to ShareId and are
            // covered by the share check, so only real parent folders are looked up.
            var parentIds = virtualFiles
                .Where(v => v.ParentId != null && v.ParentId != v.ShareId)
                .Select(v => v.ParentId)
                .Distinct()
                .ToList();

            var parents = await _applicationDbContext.VirtualFiles
                .Where(p => parentIds.Contains(p.Id))
                .ToDictionaryAsync(p => p.Id);

            // A file is dropped if its share or its direct parent folder has SyncStarted set. If
            // the parent folder is not found, the file is kept. Only the direct parent is checked,
            // not folders further up.
            return virtualFiles
                .Where(v =>
                    !(v.Share?.SyncStarted ?? false) && 
                    (v.ParentId == null || !parents.TryGetValue(v.ParentId, out var parent) || !(parent?.SyncStarted ?? false))
                ).ToList();
        }

        /// <summary>
        /// Makes the stored children of parentId match the given list: unknown ids are added, local
        /// children missing from the list are removed, and the rest get their changed properties
        /// copied. For example, given server {A, B} and local children {B, C}, A is added, C is
        /// deleted and B is updated.
        /// </summary>
        public async Task SyncVirtualFilesByParentId(IEnumerable<VirtualFile> virtualFiles, string parentId)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var localVirtualFiles = _applicationDbContext.VirtualFiles.Where(v => v.ParentId == parentId).ToList();
            var serverIds = virtualFiles.Select(s => s.Id).ToList();
            // The existence check runs over the whole table, not just this parent's children, so
            // an id already stored under another parent is not added again. It goes to the update
            // pass instead.
            var existingIds = _applicationDbContext.VirtualFiles.Where(v => serverIds.Contains(v.Id)).Select(v => v.Id).ToList();
            var virtualFilesToAdd = virtualFiles.Where(s => !existingIds.Contains(s.Id)).ToList();
            
            if (virtualFilesToAdd.Count() > 0)
            {
                await _applicationDbContext.VirtualFiles.AddRangeAsync(virtualFilesToAdd);
            }
            
            var virtualFilesToDelete = localVirtualFiles.Where(ls => !virtualFiles.Any(s => s.Id == ls.Id)).ToList();
            if (virtualFilesToDelete.Count() > 0)
            {
                _applicationDbContext.VirtualFiles.RemoveRange(virtualFilesToDelete);
            }
            // Adds and deletes are saved before the update pass, so the lookups below see the new
            // rows.
            await _applicationDbContext.SaveChangesAsync();

            // Everything in the list that was neither added nor deleted, which also covers ids
            // stored under other parents.
            var virtualFilesToUpdateProperties = virtualFiles.Where(s => !virtualFilesToAdd.Any(sa => sa.Id == s.Id) && !virtualFilesToDelete.Any(sa => sa.Id == s.Id)).ToList();
            if (virtualFilesToUpdateProperties.Count() > 0)
            {
                foreach (var virtualFileToUpdate in virtualFilesToUpdateProperties)
                {
                    var virtualFileFromDb = _applicationDbContext.VirtualFiles
                        .FirstOrDefault(s => s.Id == virtualFileToUpdate.Id);

                    // Only rows that differ are written, with one save per changed row. Id, Share
                    // and ShareId are listed for UpdateProperties alongside the stored row and the
                    // server copy.
                    if (!PropertiesHelper.AreEqual(virtualFileFromDb, virtualFileToUpdate))
                    {
                        PropertiesHelper.UpdateProperties(virtualFileFromDb, virtualFileToUpdate, new List<string>
                        {
                            nameof(VirtualFile.Id),
                            nameof(VirtualFile.Share),
                            nameof(VirtualFile.ShareId)
                        });
                        await _applicationDbContext.SaveChangesAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one item with its share attached and SyncStarted inherited from where it sits. A
        /// missing share or parent folder gives false.
        /// </summary>
        public async Task AddVirtualFile(VirtualFile virtualFile)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            // Attaches the tracked share from this context when the caller set only ShareId.
            if(virtualFile.Share == null && !string.IsNullOrEmpty(virtualFile.ShareId))
                virtualFile.Share =  _applicationDbContext.Shares.FirstOrDefault(s => s.Id == virtualFile.ShareId);

            // ParentId equal to ShareId means a top-level item, so it takes the share's flag
            // instead of a folder's.
            if (virtualFile.ParentId == virtualFile.ShareId)
            {
                var share = _applicationDbContext.Shares.FirstOrDefault(s => s.Id == virtualFile.ShareId);
                virtualFile.SyncStarted = share?.SyncStarted ?? false;
            }
            else
            {
                var parent = _applicationDbContext.VirtualFiles.FirstOrDefault(v => v.Id == virtualFile.ParentId);
                virtualFile.SyncStarted = parent?.SyncStarted ?? false;
            }

            _applicationDbContext.VirtualFiles.Add(virtualFile);
            await _applicationDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Batch form of AddVirtualFile. All shares and parents are loaded in two queries, and
        /// everything is saved together. Unlike the single form, SyncStarted is left as the caller
        /// set it when no matching share or parent is found.
        /// </summary>
        public async Task AddVirtualFiles(List<VirtualFile> virtualFiles)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var allShareIds = virtualFiles
                .Where(vf => !string.IsNullOrEmpty(vf.ShareId))
                .Select(vf => vf.ShareId)
                .Distinct()
                .ToList();

            // Ids equal to a share id in this batch are share roots, not folders, so they are left
            // out of the folder lookup.
            var allParentIds = virtualFiles
                .Where(vf => vf.ParentId != null && !allShareIds.Contains(vf.ParentId))
                .Select(vf => vf.ParentId)
                .Distinct()
                .ToList();

            var sharesDict = _applicationDbContext.Shares
                .Where(s => allShareIds.Contains(s.Id))
                .ToDictionary(s => s.Id);

            // Only parents already stored are found. A parent being added in the same batch is not
            // in this dictionary.
            var parentDict = _applicationDbContext.VirtualFiles
                .Where(v => allParentIds.Contains(v.Id))
                .ToDictionary(v => v.Id);

            foreach (var virtualFile in virtualFiles)
            {
                if (virtualFile.Share == null && !string.IsNullOrEmpty(virtualFile.ShareId)
                    && sharesDict.TryGetValue(virtualFile.ShareId, out var share))
                {
                    virtualFile.Share = share;
                }

                if (virtualFile.ParentId == virtualFile.ShareId)
                {
                    if (sharesDict.TryGetValue(virtualFile.ShareId, out var shareForStartCheck))
                    {
                        virtualFile.SyncStarted = shareForStartCheck.SyncStarted;
                    }
                }
                else
                {
                    if (virtualFile.ParentId != null && parentDict.TryGetValue(virtualFile.ParentId, out var parentVf))
                    {
                        virtualFile.SyncStarted = parentVf.SyncStarted;
                    }
                }

                _applicationDbContext.VirtualFiles.Add(virtualFile);
            }

            await _applicationDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// With ignoreAutoIncludes true the row is read without tracking and without the Share
        /// include. Otherwise Share is loaded with it.
        /// </summary>
        public async Task<VirtualFile?> GetVirtualFileById(string id, bool ignoreAutoIncludes = false)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope); 

            if(ignoreAutoIncludes)
                return await _applicationDbContext.VirtualFiles.AsNoTracking().FirstOrDefaultAsync(v => v.Id == id);
            else
                return await _applicationDbContext.VirtualFiles.Include(v => v.Share).FirstOrDefaultAsync(v => v.Id == id);
        }

        /// <summary>
        /// Resolves a backslash path of the form share name, then names down the tree. For example,
        /// "Docs\Reports\q1.pdf" finds share Docs, then Reports directly under it, then q1.pdf
        /// under Reports. A path with only a share name, such as "Docs", gives null.
        /// </summary>
        public async Task<VirtualFile?> GetVirtualFileByPath(string path)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);  

            var parts = path.Split('\\', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length <= 1) return null;
            var share = _applicationDbContext.Shares.FirstOrDefault(s => s.Name == parts[0]);
            if (share == null) return null;

            // Stored names are compared with trailing whitespace trimmed, so "Reports " matches
            // "Reports".
            var virtualFile = _applicationDbContext.VirtualFiles.FirstOrDefault(v => v.ParentId == share.Id && v.PublicName.TrimEnd() == parts[1]);
            // For a subshare, the first part may sit under the share itself or under the
            // shared root folder (SharedVirtualFileId).
            if (share.ShareType == ShareType.SubShare)
            {
                virtualFile = _applicationDbContext.VirtualFiles.FirstOrDefault(v => v.ParentId == share.Id && v.PublicName.TrimEnd() == parts[1]);
                if (virtualFile == null)
                {
                    virtualFile = _applicationDbContext.VirtualFiles.FirstOrDefault(v => v.ParentId == share.SharedVirtualFileId && v.PublicName.TrimEnd() == parts[1]);
                }
            }

            if (virtualFile != null)
            {
                // Each later segment is looked up under the current folder. If the folder is the
                // root of a sub-share, it is looked up under that sub-share instead.
                for (int i = 2; i < parts.Length; i++)
                {
                    // A segment that matched nothing ends the walk with null.
                    if (virtualFile == null) return null;
                    var subShare = _applicationDbContext.Shares.FirstOrDefault(s => s.SharedVirtualFileId == virtualFile.Id);
                    if (subShare != null)
                    {
                        // When the starting share's ShareAssociationType is 0, items under the
                        // sub-share's root folder also match. The name here is compared without
                        // trimming.
                        virtualFile = _applicationDbContext.VirtualFiles.FirstOrDefault(v => (v.ParentId == subShare.Id || (share.ShareAssociationType == 0 && v.ParentId == subShare.SharedVirtualFileId)) && v.PublicName == parts[i]);
                    }
                    else
                    {
                        // Children can be stored under either the folder's Id or its
                        // LocalVirtualFileId.
                        virtualFile = _applicationDbContext.VirtualFiles.FirstOrDefault(v => (v.ParentId == virtualFile.Id || v.ParentId == virtualFile.LocalVirtualFileId) && v.PublicName.TrimEnd() == parts[i]);
                    }
                }
            }
            return virtualFile;
        }

        /// <summary>
        /// Direct children only; use GetAllDescendansAsync for the whole subtree.
        /// </summary>
        public async Task<List<VirtualFile>> GetVirtualFilesByParentId(string parentId)
        {
            using var scope = _scopeFactory.CreateScope();
            return await GetDbContext(scope).VirtualFiles.Where(v => v.ParentId == parentId).ToListAsync();
        }

        public async Task<List<VirtualFile>> GetVirtualFilesByShareId(string shareId)
        {
            using var scope = _scopeFactory.CreateScope();
            return await GetDbContext(scope).VirtualFiles.Where(v => v.ShareId == shareId).ToListAsync();

        }

        public async Task<List<VirtualFile>> GetLockedVirtualFilesByShareId(string shareId)
        {
            using var scope = _scopeFactory.CreateScope();
            return await GetDbContext(scope).VirtualFiles.Where(v => v.ShareId == shareId && v.IsLocked).ToListAsync();
        }

        /// <summary>
        /// Copies the caller's values onto the stored row and saves. Besides Id, Share and ShareId,
        /// the list given to UpdateProperties also names SyncStarted, IsNeedScan and
        /// LocalVirtualFileId. Gives false when the id is not stored.
        /// </summary>
        public async Task<bool> UpdateVirtualFile(VirtualFile virtualFile)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var virtualFileFromDb = _applicationDbContext.VirtualFiles.FirstOrDefault(v => v.Id == virtualFile.Id);
            if (virtualFileFromDb != null)
            {
                PropertiesHelper.UpdateProperties(virtualFileFromDb, virtualFile, new System.Collections.Generic.List<string>
                        {
                            nameof(VirtualFile.Id),
                            nameof(VirtualFile.Share),
                            nameof(VirtualFile.ShareId),
                            nameof(VirtualFile.SyncStarted),
                            nameof(VirtualFile.IsNeedScan),
                            nameof(VirtualFile.LocalVirtualFileId)
                        });
                await _applicationDbContext.SaveChangesAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works on a target the caller already holds, with no context or save. The caller's own
        /// context must save it. Its list names Id, Share, ShareId and IsNeedScan, so SyncStarted
        /// and LocalVirtualFileId are handled differently than in UpdateVirtualFile.
        /// </summary>
        public async Task<bool> UpdateVirtualFileWithoutSave(VirtualFile target, VirtualFile source)
        {
            if (target != null)
            {
                PropertiesHelper.UpdateProperties(target, source, new System.Collections.Generic.List<string>
                        {
                            nameof(VirtualFile.Id),
                            nameof(VirtualFile.Share),
                            nameof(VirtualFile.ShareId),
                            nameof(VirtualFile.IsNeedScan)
                        });

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Moves an item to another share by setting both the navigation and the key. Gives false
        /// if either row is missing, or if the save changes no rows, as when the item already
        /// pointed at that share.
        /// </summary>
        public async Task<bool> UpdateVirtualFileShare(string virtualFileId, string shareId)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var virtualFileFromDb = _applicationDbContext.VirtualFiles.Include(v=>v.Share).FirstOrDefault(v => v.Id == virtualFileId);
            var shareFromDb =  _applicationDbContext.Shares.FirstOrDefault(s => s.Id == shareId);

            if (virtualFileFromDb != null && shareFromDb != null)
            {
                virtualFileFromDb.Share = shareFromDb;
                virtualFileFromDb.ShareId = shareFromDb.Id;
   
                return (await _applicationDbContext.SaveChangesAsync() > 0);
            }
            return false;
        }
     
        /// <summary>
        /// A folder is removed together with its whole subtree, including the contents of a
        /// sub-share rooted at it, all in one save. A file removes only itself.
        /// </summary>
        public async Task<bool> DeletePermanentlyVirtualFileById(string id)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            VirtualFile? virtualFileToDelete = _applicationDbContext.VirtualFiles.FirstOrDefault(v => v.Id == id);

            if (virtualFileToDelete != null)
            {
                if (!virtualFileToDelete.IsFile)
                {
                    var descendantsToDelete = await GetAllDescendansAsync(_applicationDbContext, virtualFileToDelete.Id);
                    _applicationDbContext.VirtualFiles.RemoveRange(descendantsToDelete);
                }

                _applicationDbContext.VirtualFiles.Remove(virtualFileToDelete);
                await _applicationDbContext.SaveChangesAsync();
                return true;
            }
            return false;
        }

      
        /// <summary>
        /// Removes exactly the given entities. Their children are not looked up.
        /// </summary>
        public async Task DeletePermanentlyVirtualFiles(List<VirtualFile> virtualFiles)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            _applicationDbContext.VirtualFiles.RemoveRange(virtualFiles);
            await _applicationDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Collects the subtree under parentId depth-first: each child comes first, then its own
        /// descendants. If a sub-share has parentId as its root folder, items stored directly under
        /// that sub-share's id count as children as well.
        /// </summary>
        private async Task<List<VirtualFile>> GetAllDescendansAsync(IApplicationDbContext applicationDbContext, string parentId)
        {
            var descendants = new List<VirtualFile>();
            var children = applicationDbContext.VirtualFiles.Where(v => v.ParentId == parentId).ToList();

            var subShare = applicationDbContext.Shares.FirstOrDefault(s => s.SharedVirtualFileId == parentId);
            if (subShare != null)
            {
                var subfiles = applicationDbContext.VirtualFiles.Where(v => v.ParentId == subShare.Id);
                if (subfiles != null && subfiles.Count() > 0)
                {
                    children.AddRange(subfiles);
                }
            }

            foreach (var child in children)
            {
                descendants.Add(child);
                var childDescendants = await GetAllDescendansAsync(applicationDbContext, child.Id);
                descendants.AddRange(childDescendants);
            }

            return descendants;
        }

        /// <summary>
        /// Picks one of the two path builders. A missing item, or a path that cannot be built,
        /// gives null.
        /// </summary>
        public async Task<string?> GetPath(string virtualFileId, bool inSubShare = false)
        {
            // inSubShare == true - we are looking for path of virtual file in ophaned sub share
            // inSubShare == false - we are loking for path of virtual file in reagular path that may contain sub shares
            string result;
            if (inSubShare)
            {
                result = await GetSubSharePath(virtualFileId);
            }
            else
            {
                result = await GetRegularPath(virtualFileId);
            }

            return result;
        }

        public async Task<List<string>?> GetPaths(string virtualFileId)
        {
            // Tries both path forms and keeps those that came out non-empty, so the list holds
            // zero, one or two entries.
            var result = new List<string>() { await GetRegularPath(virtualFileId), await GetSubSharePath(virtualFileId) };
            
            return result.Where(x=>!string.IsNullOrWhiteSpace(x)).ToList();
        }

        public async Task<VirtualFile?> GetVirtualFileByLocalVirtualFileId(string localVirtualFileId)
        {
            using var scope = _scopeFactory.CreateScope();
            // Looks the item up by the local id, not by Id, and loads its Share with it.
            return GetDbContext(scope).VirtualFiles.Include(v => v.Share).FirstOrDefault(v => v.LocalVirtualFileId == localVirtualFileId);
        }

        /// <summary>
        /// Flips the item's SyncStarted and copies the new value to every descendant folder. Files
        /// below it keep their own value. Everything is saved at once.
        /// </summary>
        public async Task<bool> ToggleSyncStarted(string id)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var virtualFileFromDb = _applicationDbContext.VirtualFiles.FirstOrDefault(v => v.Id == id);
            if (virtualFileFromDb == null) return false;

            virtualFileFromDb.SyncStarted = !virtualFileFromDb.SyncStarted;

            var descendants = await GetAllDescendansAsync(_applicationDbContext, id);
            foreach (var descendant in descendants)
            {
                if (!descendant.IsFile)
                {
                    descendant.SyncStarted = virtualFileFromDb.SyncStarted;
                }
            }

            _applicationDbContext.SaveChanges();
            return true;
        }

        /// <summary>
        /// Lists ancestor ids from the direct parent upwards, from one read of all Id and ParentId
        /// pairs. For example, with c under b and b under a, where a has no parent, "c" gives [b,
        /// a]. The walk ends at an empty parent, an unknown id, or an id seen before.
        /// </summary>
        public async Task<List<string>> GetParentIdsAsync(string id)
        {
            using var scope = _scopeFactory.CreateScope();
            var dict = await GetDbContext(scope).VirtualFiles.AsNoTracking().Select(v => new { v.Id, v.ParentId }).ToListAsync();
            var parentDict = dict.ToDictionary(x => x.Id, x => x.ParentId);

            var result = new List<string>();
            var visited = new HashSet<string>(StringComparer.Ordinal);
            var current = id;

            while (parentDict.TryGetValue(current, out var parentId) && !string.IsNullOrEmpty(parentId) && visited.Add(current))
            {
                result.Add(parentId);
                current = parentId;
            }

            return result;
        }
        
        /// <summary>
        /// Builds "ShareName\folder\...\name" from the item up to its Normal share. A sub-share
        /// item is rooted at the sub-share's parent share.
        /// </summary>
        private async Task<string?> GetRegularPath(string virtualFileId)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            var virtualFile = await applicationDbContext.VirtualFiles.Include(vf => vf.Share).FirstOrDefaultAsync(v => v.Id == virtualFileId);
            if (virtualFile == null)
                return null;

            var allShares = await applicationDbContext.Shares.ToListAsync();

            // The path is rooted at a Normal share: either the item's own share or, for a
            // sub-share, its parent share.
            var parentShare = virtualFile.Share?.ShareType == ShareType.Normal
                ? virtualFile.Share
                : !string.IsNullOrEmpty(virtualFile.Share?.ParentShareId)
                    ? allShares.FirstOrDefault(s => s.Id == virtualFile.Share.ParentShareId)
                    : null;

            if (parentShare == null)
                return null;

            var parentShareId = parentShare.Id;
            var result = NormalizeFileName(virtualFile.PublicName);
            var current = virtualFile;

            // Climbs until the parent is the root share. For example, q1.pdf in Reports, with
            // Reports directly under share Docs, gives Docs\Reports\q1.pdf.
            while (current.ParentId != parentShareId)
            {
                if (string.IsNullOrEmpty(current.ParentId))
                    return null;

                var child = await applicationDbContext.VirtualFiles
                    .FirstOrDefaultAsync(v => v.Id == current.ParentId);

                // A ParentId that is not a stored item may be a sub-share's id. The climb then
                // continues from that sub-share's root folder, so the path runs through it inside
                // the parent share.
                if (child == null)
                {
                    var parentShareForChild = allShares.FirstOrDefault(s => s.Id == current.ParentId);
                    if (parentShareForChild?.SharedVirtualFileId == null)
                        return null;

                    child = await applicationDbContext.VirtualFiles
                        .FirstOrDefaultAsync(v => v.Id == parentShareForChild.SharedVirtualFileId);

                    if (child == null)
                        return null;
                }

                result = Path.Combine(NormalizeFileName(child.PublicName), result);
                current = child;
            }

            result = Path.Combine(parentShare.Name, result);

            return result;
        }

        /// <summary>
        /// Builds a path relative to a sub-share. For an item stored in a sub-share, it climbs to
        /// the sub-share's id and prefixes the sub-share name. For an item stored in a Normal
        /// share, it climbs to the nearest sub-share root folder and prefixes that sub-share's
        /// name.
        /// </summary>
        private async Task<string?> GetSubSharePath(string virtualFileId)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var virtualFile = await _applicationDbContext.VirtualFiles.FirstOrDefaultAsync(v => v.Id == virtualFileId);
            if (virtualFile == null) return null;

            var share = await _applicationDbContext.Shares.FirstOrDefaultAsync(s => s.Id == virtualFile.ShareId);
            if (share == null) return null;

            // A subshare builds its path up to its own id and prefixes the share name. A null
            // parent along the way ends the walk with null.
            if (share.ShareType == ShareType.SubShare)
            {
                // The walk stops when the item's parent is the sub-share id itself, which marks a
                // top-level item of the sub-share.
                var sharePath = share.Id;
                var path = virtualFile.PublicName.Normalize(NormalizationForm.FormC).TrimEnd();
                while (sharePath != virtualFile.ParentId)
                {
                    virtualFile = _applicationDbContext.VirtualFiles.FirstOrDefault(v => v.Id == virtualFile.ParentId);
                    if (virtualFile == null) return null;
                    path = Path.Combine(virtualFile.PublicName.Normalize(NormalizationForm.FormC).TrimEnd(), path);
                }
                path = Path.Combine(share.Name, path);
                return path;
            }
            else
            {
               
                var subShareRootVirtualFileIds = _applicationDbContext.Shares
                    .Where(s => s.ParentShareId == share.Id && s.SharedVirtualFileId != null)
                    .Select(s => s.SharedVirtualFileId)
                    .ToHashSet();

                // A Normal share with no sub-shares has no sub-share path.
                if (!subShareRootVirtualFileIds.Any()) return null;

                var pathParts = NormalizePathSegment(virtualFile.PublicName);
                // The name of the root folder itself is not added; the sub-share name takes its
                // place.
                while (!string.IsNullOrEmpty(virtualFile.ParentId) && !subShareRootVirtualFileIds.Contains(virtualFile.ParentId))
                {
                    var parentVirtualFile = _applicationDbContext.VirtualFiles.FirstOrDefault(v => v.Id == virtualFile.ParentId);
                    if (parentVirtualFile == null) return null;
                    pathParts = Path.Combine(NormalizePathSegment(parentVirtualFile.PublicName), pathParts);
                    virtualFile = parentVirtualFile;
                }

                // If the climb ran out of parents without meeting a sub-share root, the relative
                // path is returned without any share name.
                if (!string.IsNullOrEmpty(virtualFile.ParentId) && subShareRootVirtualFileIds.Contains(virtualFile.ParentId))
                {
                    var rootVirtualFileId = virtualFile.ParentId; // == root VF id of the subShare where the file/folder is
                    var subShareWithFile = _applicationDbContext.Shares
                        .FirstOrDefault(s => s.ParentShareId == share.Id && s.SharedVirtualFileId == rootVirtualFileId);

                    if (subShareWithFile != null)
                    {
                        pathParts = Path.Combine(subShareWithFile.Name, pathParts);
                    }
                }
                return pathParts;
            }
        }

        /// <summary>
        /// Finds the item by Id or LocalVirtualFileId and sets Share to the share that actually
        /// contains it. Items in a sub-share's own records keep that sub-share. Items in a Normal
        /// share get the nearest enclosing sub-share, found by climbing the parents to a sub-share
        /// root folder, or else the Normal share.
        /// </summary>
        public async Task<VirtualFile?> GetVirtualFileWithShareOrSubshareAsync(string id)
        {
            using var scope = _scopeFactory.CreateScope();
            var db = GetDbContext(scope);

            var virtualFile = await db.VirtualFiles
                .Include(v => v.Share)
                .FirstOrDefaultAsync(v => v.Id == id || v.LocalVirtualFileId == id);
            if (virtualFile == null) return null;

            var share = virtualFile.Share ?? await db.Shares.FirstOrDefaultAsync(s => s.Id == virtualFile.ShareId);

            if (share == null) return null;

            if (share.ShareType == ShareType.SubShare)
            {
                virtualFile.Share = share;
                return virtualFile;
            }

            // Keyed by root folder id, so each parent visited on the climb needs only one
            // dictionary check.
            var subSharesByRootId = await db.Shares
                .Where(s => s.ParentShareId == share.Id && s.SharedVirtualFileId != null)
                .ToDictionaryAsync(s => s.SharedVirtualFileId, s => s);

            if (subSharesByRootId.Count == 0)
            {
                virtualFile.Share = share;
                return virtualFile;
            }

            Share? foundSubShare = null;

            var current = virtualFile;
            while (!string.IsNullOrEmpty(current.ParentId))
            {
                var parentId = current.ParentId;

                if (subSharesByRootId.TryGetValue(parentId, out var subShare))
                {
                    foundSubShare = subShare;
                    break;
                }

                current = await db.VirtualFiles.FirstOrDefaultAsync(v => v.Id == parentId);
                // A broken parent chain ends the climb, and the Normal share is used.
                if (current == null) break;
            }

            virtualFile.Share = foundSubShare ?? share;
            return virtualFile;
        }

        /// <summary>
        /// Items of the share plus those of every sub-share whose ParentShareId points to it, from
        /// two queries.
        /// </summary>
        public async Task<List<VirtualFile>> GetVirtualFilesFromSubSharesAndShareByParentShareId(string shareId)
        { 
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);
            var shareIds = await _applicationDbContext.Shares.Where(s => s.Id == shareId || s.ParentShareId == shareId).Select(s => s.Id).ToListAsync();
            return await _applicationDbContext.VirtualFiles.Where(v => shareIds.Contains(v.ShareId)).ToListAsync();
        }

        /// <summary>
        /// Sets the flag and saves, giving true even when the value did not change. Only an unknown
        /// id gives false.
        /// </summary>
        public async Task<bool> LockOrUnlockVirtualFile(string virtualFileId, bool isLocked)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var virtualFileFromDb = await _applicationDbContext.VirtualFiles.FirstOrDefaultAsync(v => v.Id == virtualFileId);

            if (virtualFileFromDb == null) return false;

            virtualFileFromDb.IsLocked = isLocked;
            await _applicationDbContext.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Breadth-first search of the subtree below parentId, one query per level. It gives true
        /// as soon as an item is locked by someone other than userId. Locks held by userId, and the
        /// parentId item itself, are not counted.
        /// </summary>
        public async Task<bool> HasLockedDescendant(string parentId, string userId, CancellationToken cancellationToken)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var visited = new HashSet<string>(StringComparer.Ordinal);
            var parents = new List<string> { parentId };

            while (parents.Count > 0)
            {
                // Folders already expanded are skipped, so a cycle in ParentId cannot loop
                // forever.
                var nextParents = parents.Where(id => visited.Add(id)).ToList();
                if (nextParents.Count == 0)
                    break;

                var descendants = await _applicationDbContext.VirtualFiles
                    .Where(v => nextParents.Contains(v.ParentId))
                    .Select(v => new { v.Id, v.IsFile, v.IsLocked, v.LockedBy })
                    .ToListAsync(cancellationToken);

                if (descendants.Any(c => c.IsLocked && c.LockedBy != userId))
                    return true;

                // Only folders are expanded into the next level.
                parents = descendants.Where(c => !c.IsFile).Select(c => c.Id).ToList();
            }

            return false;
        }

        /// <summary>
        /// Moves every direct child of tempId under virtualFileId in one save. The item with id
        /// tempId itself is not touched.
        /// </summary>
        public async Task UpdateVirtualFilesWithTemporarlyId(string tempId, string virtualFileId)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var virtualFiles = await _applicationDbContext.VirtualFiles.Where(v => v.ParentId == tempId).ToListAsync();
            foreach (var virtualFile in virtualFiles)
            {
                virtualFile.ParentId = virtualFileId;
            }
            await _applicationDbContext.SaveChangesAsync();
        }

        public async Task UpdateVirtualFileName(string virtualFileId, string publicName)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);

            var virtualFile = await _applicationDbContext.VirtualFiles.FirstOrDefaultAsync(v => v.Id == virtualFileId);

            if (virtualFile != null)
            {
                virtualFile.PublicName = publicName;
                await _applicationDbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Every requested id becomes a key, and ids not found map to null. A repeated id in the
        /// input makes ToDictionary throw.
        /// </summary>
        public async Task<Dictionary<string, VirtualFile?>> GetVirtualFilesByIds(List<string> virtualFileIds)
        {
            using var scope = _scopeFactory.CreateScope();
            var _applicationDbContext = GetDbContext(scope);
            var virtualFiles = await _applicationDbContext.VirtualFiles.Include(v => v.Share).Where(v => virtualFileIds.Contains(v.Id)).ToListAsync();
           
            var foundDict = virtualFiles.ToDictionary(v => v.Id, v => v);
            return virtualFileIds.ToDictionary(id => id, id => foundDict.ContainsKey(id) ? foundDict[id] : null);
        }

        /// <summary>
        /// Composes the name to Unicode Form C and trims trailing whitespace, for example "Report "
        /// becomes "Report". This matches the trimmed comparisons used by the path lookups.
        /// </summary>
        internal static string NormalizeFileName(string name)
            => name.Normalize(NormalizationForm.FormC).TrimEnd();

        /// <summary>
        /// Same normalization as NormalizeFileName, applied to the segments built by
        /// GetSubSharePath.
        /// </summary>
        internal static string NormalizePathSegment(string name)
            => name.Normalize(NormalizationForm.FormC).TrimEnd();
    }
}
