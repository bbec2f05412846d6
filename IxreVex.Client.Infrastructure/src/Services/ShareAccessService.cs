/*
 * Sets a shared folder's file-system attributes from the user's share right: Write or Owner makes
 * it normal, and any other right makes it read-only. Errors are logged rather than thrown to the
 * caller.
 */
using IxreVex.Client.Common.Enums.Shares;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.IO;
using System.Security.Principal;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Services;

public class ShareAccessService : IShareAccessService
{
    private readonly ILogger<ShareAccessService> _logger;

    public ShareAccessService(ILogger<ShareAccessService> logger)
    {
        _logger = logger;
    }

    public async Task UpdateShareAccess(string directoryPath, ShareAssociationType shareAssociationType)
    {
        var folderInfo = new DirectoryInfo(directoryPath);
        if (folderInfo == null) return;
        try
        {
            var worldAcc = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            // Only the folder's own attributes change; any right other than write or owner makes it
            // read-only, and the worldAcc SID is not applied.
            var folderAttributes = shareAssociationType == ShareAssociationType.Write || shareAssociationType == ShareAssociationType.Owner ? FileAttributes.Normal : FileAttributes.ReadOnly;

            // Assigning Attributes replaces the whole set, so flags such as Hidden are cleared as
            // well; a missing directory throws here and ends up in the log.
            folderInfo.Attributes = folderAttributes;
        }
        catch (Exception e)
        {
            _logger.LogError("Error while updating share access, Exception: " + e.Message, e);
        }
    }
}
