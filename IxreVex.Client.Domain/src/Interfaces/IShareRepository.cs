/*
 * Declares asynchronous lookups, single and bulk changes, and sync-state updates for Share
 * entities. Shares are addressed by id, path, name, parent id or shared virtual file id.
 */
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Domain.Interfaces;

using System.Collections.Generic;

public interface IShareRepository
{
    Task<List<Share>> GetShares();
    Task<Share?> GetShareById(string id);
    Task<Share> GetShareByPath(string path);
    Task<bool> NameExists(string path);
    Task<List<Share>> GetSharesByParentId(string id);
    Task<Share?> GetShareBySharedVirtualFileId(string sharedVirtualFileId);
    Task AddShare(Share share);
    /// <summary>
    /// The element type is nullable, so the list may hold null entries.
    /// </summary>
    Task AddShares(List<Share?> shares);
    Task DeleteShare(Share share);
    Task DeleteShares(List<Share> shares);
    Task UpdateShare(Share share);
    Task UpdateShares(IEnumerable<Share> shares);
    Task<bool> UpdateShareLastAppliedTick(string shareId, long tick);
    /// <summary>
    /// Takes ShareDto objects rather than Share entities.
    /// </summary>
    Task RenameDuplicates(List<ShareDto> shares);
    Task<Share?> UpdateLocalShareName(string shareId, string shareName);
    Task<bool> ToggleSyncStartedByName(string shareName);
    Task UpdateIsScanNeedAsync(string shareId, bool isNeedScan);
    Task SetInitialSyncCompletedAsync(string shareId);
    /// <summary>
    /// The only synchronous member here; it returns nothing to await.
    /// </summary>
    void MarkAllSharesForScan();
}
