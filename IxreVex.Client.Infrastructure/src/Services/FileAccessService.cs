/*
 * Locks or unlocks a file on disk by replacing its attributes with ReadOnly or Normal, based on
 * the lock state and permissions. It returns false and changes nothing when the file is missing.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using System.IO;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Services;

public class FileAccessService : IFileAccessService
{
    private readonly ILogger<FileAccessService> _logger;
    public FileAccessService(ILogger<FileAccessService> logger)
    {
        _logger = logger;
    }
    public async Task<bool> UpdateVirtualFileAccess(string fullPath, bool isLocked, Permissions permissions, bool canModifyIfIsUnlock)
    {
        _logger.LogInformation("Updating file permissions for fullPath: " + fullPath);

        FileInfo fileInfo = new FileInfo(fullPath);
        FileAttributes newFileAttributes = FileAttributes.ReadOnly; // Lock access by default

        if (!fileInfo.Exists)
        {
            _logger.LogInformation("File not found: " + fullPath);
            return false;
        }

        // The file is writable when locked but the permissions allow updates, or when unlocked and
        // modification is allowed; null permissions count as no update right.
        if ((isLocked && permissions?.CanUpdateFiles == true) ||
            (!isLocked && canModifyIfIsUnlock))
        {
            newFileAttributes = FileAttributes.Normal;
        }

        // The assignment replaces every attribute, so flags such as Hidden are cleared too.
        fileInfo.Attributes = newFileAttributes;

        _logger.LogInformation("File permissions updated successfully");

        return true;
    }
}
