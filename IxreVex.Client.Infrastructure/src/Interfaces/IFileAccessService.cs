/*
 * Contract for applying lock state and permissions to a virtual file at a full path, reporting
 * success as a boolean.
 */
using IxreVex.Client.Common.Models.DTOs;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Interfaces;

public interface IFileAccessService
{
    Task<bool> UpdateVirtualFileAccess(string fullPath, bool isLocked, Permissions permissions, bool canModifyIfIsUnlock);
}
