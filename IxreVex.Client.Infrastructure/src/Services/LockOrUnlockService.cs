/*
 * Maps a user's share right, company role and lock ownership to a Permissions set for a file. The
 * result depends on these three inputs alone.
 */
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Infrastructure.Interfaces;
namespace IxreVex.Client.Infrastructure.Services;

public class LockOrUnlockService : ILockOrUnlockService
{
    private readonly ILogger<LockOrUnlockService> _logger;

    public LockOrUnlockService(ILogger<LockOrUnlockService> logger)
    {
        _logger = logger;
    }

    public Permissions GetFilePermissions(ShareAssociationType shareRights, AssociationType companyRights, bool isFileLockedByUser)
    {
        // User has write permission if he is company owner or has write permission in share
        var canWrite = shareRights == ShareAssociationType.Write || companyRights == AssociationType.Admin;
        // Any share right other than Read or Write, such as Owner, leaves canRead false.
        var canRead = shareRights == ShareAssociationType.Read || shareRights == ShareAssociationType.Write;

        // Example: share Read, company Admin, not locked by the user gives canRead and canWrite
        // true and every lock-dependent flag false; locking the file turns those six flags true.
        // The first three flags are always true.
        return new Permissions(true, true, true,
                               canRead, canRead,
                               isFileLockedByUser && canRead, isFileLockedByUser && canRead, isFileLockedByUser && canRead, isFileLockedByUser && canRead, canRead,
                               canWrite,
                               isFileLockedByUser && canRead, isFileLockedByUser && canRead);
    }
}
