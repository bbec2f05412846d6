/*
 * Reads and writes Share rows through the application database context, and also updates the
 * folder rows in VirtualFiles when sync is toggled. Every method except RenameDuplicates opens its
 * own scope from the injected scope factory. It takes a context from GetDbContext for that scope,
 * and both are disposed when it returns, so no context or tracked entity is shared between calls.
 * Changes to entities loaded inside a method are persisted by that same method's save. Name
 * clashes are handled in two places: RenameDuplicates suffixes incoming DTO names, and
 * UpdateLocalShareName numbers a clashing name through GetDuplicateShareName.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Data;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.Common.Models;

namespace IxreVex.Client.Domain.Repositories
{
    public class ShareRepository : BaseRepository, IShareRepository
    {
        /// <summary>
        /// Stored instead of a context so each call can create a fresh, short-lived scope and
        /// context of its own.
        /// </summary>
        private readonly IServiceScopeFactory _scopeFactory;

        public ShareRepository(IServiceScopeFactory scopeFactory)

        {
            _scopeFactory = scopeFactory;
        }

        public async Task<List<Share>> GetShares()
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            // Company is included eagerly, and the returned shares outlive the context that loaded
            // them.
            return applicationDbContext.Shares.Include(s => s.Company).ToList();
        }

        public async Task<Share?> GetShareById(string id)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            return applicationDbContext.Shares
                .Include(s => s.Company)
                .FirstOrDefault(s => s.Id == id);
        }

        public async Task<Share?> GetShareByPath(string path)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            // Matches the path against Name exactly, whereas NameExists ignores case.
            return applicationDbContext.Shares
                .Include(s => s.Company)
                .FirstOrDefault(s => s.Name == path);
        }

        public async Task<bool> NameExists(string name)
        {
            // A null or empty name is reported as absent without opening a scope or querying.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);
            // Both sides are lowercased, so a stored "Docs" makes NameExists("docs") return true.
            return applicationDbContext.Shares.Any(s => s.Name.ToLower() == name.ToLower());
        }

        public async Task<List<Share>> GetSharesByParentId(string id)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);
            // A share counts as a child when either its accessible parent id or its no-access
            // parent id matches, so both kinds of child come back in one list.
            return await applicationDbContext.Shares.Where(s => s.ParentShareId == id || s.ParentShareWithNoAccessId == id).ToListAsync();
        }

        public async Task<Share?> GetShareBySharedVirtualFileId(string sharedVirtualFileId)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);
            // Unlike the other single-share lookups, this one does not include Company.
            return applicationDbContext.Shares
                .FirstOrDefault(s => s.SharedVirtualFileId == sharedVirtualFileId);
        }

        public async Task AddShare(Share share)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            // Check if a share with the same ID already exists to avoid duplicates
            if (!applicationDbContext.Shares.Any(s => s.Id == share.Id))
            {
                // When the Id already exists nothing is added or saved, and no exception is
                // raised.
                applicationDbContext.Shares.Add(share);
                await applicationDbContext.SaveChangesAsync();
            }
        }

        public async Task AddShares(List<Share> shares)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);
            // There is no duplicate check here, unlike AddShare, and all shares are written by one
            // SaveChangesAsync call.
            applicationDbContext.Shares.AddRange(shares);
            await applicationDbContext.SaveChangesAsync();
        }

        public async Task DeleteShare(Share share)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);
            // The passed entity was loaded by another context, so Remove attaches it to this
            // context, and the delete is matched by its key.
            applicationDbContext.Shares.Remove(share);
            await applicationDbContext.SaveChangesAsync();
        }

        public async Task DeleteShares(List<Share> shares)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);
            applicationDbContext.Shares.RemoveRange(shares);
            await applicationDbContext.SaveChangesAsync();
        }

        public async Task UpdateShares(IEnumerable<Share> shares)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            // Each share goes through UpdateShare, which opens its own scope and saves separately,
            // so if a later share fails, the earlier ones stay saved.
            if (shares.Count() > 0)
            {
                foreach (var share in shares)
                {
                    await UpdateShare(share);
                }
            }
        }

        public async Task UpdateShare(Share share)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);
            // The listed fields are copied onto the tracked row. Fields not copied, such as
            // LocalName, LastAppliedTick, SyncStarted and InitialSyncCompleted, keep their stored
            // values.
            var shareFromDb = applicationDbContext.Shares.FirstOrDefault(s => s.Id == share.Id);
            shareFromDb.Name = share.Name;
            shareFromDb.SharedVirtualFileId = share.SharedVirtualFileId;
            shareFromDb.CompanyId = share.CompanyId;
            shareFromDb.ParentShareId = share.ParentShareId;
            shareFromDb.CreateTime = share.CreateTime;
            shareFromDb.UpdateTime = share.UpdateTime;
            shareFromDb.DeleteTime = share.DeleteTime;
            shareFromDb.ShareAssociationType = share.ShareAssociationType;
            shareFromDb.ShareType = share.ShareType;
            shareFromDb.FileAttributes = share.FileAttributes;
            shareFromDb.DiskUsage = share.DiskUsage;
            shareFromDb.Domain = share.Domain;
            shareFromDb.ParentShareWithNoAccessId = share.ParentShareWithNoAccessId;
            shareFromDb.IsNeedScan = share.IsNeedScan;
            await applicationDbContext.SaveChangesAsync();
        }

        public async Task<bool> UpdateShareLastAppliedTick(string shareId, long tick)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);
            var shareFromDb = applicationDbContext.Shares.FirstOrDefault(s => s.Id == shareId);
            // Returns false when no share has this Id, and true once the tick is saved.
            if (shareFromDb == null)
            {
                return false;
            }

            shareFromDb.LastAppliedTick = tick;
            await applicationDbContext.SaveChangesAsync();
            return true;
        }

        public async Task<bool> ToggleSyncStartedByName(string shareName)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            var shareFromDb = applicationDbContext.Shares.FirstOrDefault(s => s.Name == shareName);
            if (shareFromDb == null)
            {
                return false;
            }

            // The share's flag is flipped, but its folder rows are then assigned the new value
            // rather than flipped, so they all end up matching the share.
            shareFromDb.SyncStarted = !shareFromDb.SyncStarted;

            // Only folder entries (IsFile false) are collected, from the share itself and from its
            // direct child shares; shares further down are not visited.
            var virtualFiles = applicationDbContext.VirtualFiles.Where(v => v.ShareId == shareFromDb.Id && v.IsFile == false).ToList();
            var subShare = applicationDbContext.Shares.Where(s => s.ParentShareId == shareFromDb.Id);
            foreach (var share in subShare)
            {
                var subVirtualFiles = applicationDbContext.VirtualFiles.Where(v => v.ShareId == share.Id && v.IsFile == false).ToList();
                if (subVirtualFiles != null && subVirtualFiles.Any())
                {
                    virtualFiles.AddRange(subVirtualFiles);
                }
            }

            foreach (var virtualFile in virtualFiles)
            {
                virtualFile.SyncStarted = shareFromDb.SyncStarted;
            }

            // A single save writes the share's flag and every folder change together.
            await applicationDbContext.SaveChangesAsync();

            return true;
        }

        public async Task RenameDuplicates(List<ShareDto> shares)
        {
            // Ordering by creation time before grouping puts the oldest share first in each
            // case-insensitive name group, so the Skip below leaves that one unchanged.
            var gr = shares.OrderBy(o => o.TimeStamps.CreateTime).GroupBy(s => s.Name, StringComparer.OrdinalIgnoreCase);
            foreach (var groupOfDuplicateShareNames in gr.Where(g => g.Count() > 1))
            {
                bool haveLocalName = groupOfDuplicateShareNames.FirstOrDefault(s => !string.IsNullOrEmpty(s.LocalName)) != null;
                // For example, take two shares named "Data", neither with a LocalName: the older
                // keeps "Data", and the newer becomes "Data " followed by the first five
                // characters of its Id. A group in which any share has a LocalName is left as it
                // is.
                foreach (var share in groupOfDuplicateShareNames.Skip(haveLocalName ? 0 : 1))
                {
                    if (!haveLocalName)
                    {
                        share.Name = $"{share.Name} {share.Id.Substring(0, 5)}";
                    }
                }
            }
        }

        public async Task<Share?> UpdateLocalShareName(string shareId, string shareName)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            Share? shareFromDb = applicationDbContext.Shares.FirstOrDefault(s => s.Id == shareId);
            if (shareFromDb == null)
            {
                return null;
            }

            // The clash check compares names exactly, so case matters here.
            var shareNameExist = applicationDbContext.Shares.FirstOrDefault(s => s.Name == shareName);
            string newShareName = shareName;
            if (shareNameExist != null)
            {
                newShareName = GetDuplicateShareName(applicationDbContext, shareName);
            }

            shareFromDb.LocalName = newShareName;
            // Both LocalName and Name receive the final name, so name lookups such as
            // GetShareByPath find the share under the new value.
            shareFromDb.Name = newShareName;

            await applicationDbContext.SaveChangesAsync();
            return shareFromDb;
        }

        public async Task UpdateIsScanNeedAsync(string shareId, bool isNeedScan)
        {
            using var scope = _scopeFactory.CreateScope();
            var dbContext = GetDbContext(scope);
            // FindAsync looks the share up by primary key, and a missing share is ignored without
            // error.
            var sharefromDb = await dbContext.Shares.FindAsync(shareId);
            if (sharefromDb != null)
            {
                sharefromDb.IsNeedScan = isNeedScan;
                await dbContext.SaveChangesAsync();
            }
        }

        public async Task SetInitialSyncCompletedAsync(string shareId)
        {
            using var scope = _scopeFactory.CreateScope();
            var dbContext = GetDbContext(scope);
            var sharefromDb = await dbContext.Shares.FindAsync(shareId);
            // Only a change from false to true is saved, so repeated calls leave an already
            // completed share untouched.
            if (sharefromDb != null && !sharefromDb.InitialSyncCompleted)
            {
                sharefromDb.InitialSyncCompleted = true;
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Queries "name (1)", "name (2)" and so on, and returns the first that no share uses. For
        /// example, if "Docs" and "Docs (1)" exist, "Docs (1)" is found, count moves to 2, and
        /// "Docs (2)" is returned.
        /// </summary>
        private string GetDuplicateShareName(IApplicationDbContext applicationDbContext, string name)
        {
            Share? duplicateShare = new Share();
            string duplicateShareName = name;
            int count = 1;
            do
            {
                duplicateShareName = $"{name} ({count})";
                duplicateShare = applicationDbContext.Shares.FirstOrDefault(s => s.Name == duplicateShareName);
                count++;
            }
            while (duplicateShare?.Id != null);
            return duplicateShareName;
        }

        public void MarkAllSharesForScan()
        {
            using var scope = _scopeFactory.CreateScope();
            var dbContext = GetDbContext(scope);
            var shares = dbContext.Shares.ToList();
            foreach (var share in shares)
            {
                share.IsNeedScan = true;
            }
            // Uses the synchronous SaveChanges, so the calling thread blocks until every share's
            // flag is written.
            dbContext.SaveChanges();
        }
    }
}
