/*
 * Declares notifications for share disk usage updates, public link creation, file conflicts,
 * blocked accounts and finished share syncs. Each event is paired with a receive method whose
 * parameters match the event's tuple payload. The shares-synced pair carries no data.
 */
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Core.Interfaces
{
    public interface INotificationHandlerService
    {
        event EventHandler<(string shareId, long fileSize, ShareActionType action, string newName, bool ignoreDebounce, long sizeOnDisk, bool isNeedRecalulation)> ShareDiskUsageUpdatedNotificationReceived;
        /// <summary>
        /// The defaults let callers send just a share id: action Update, sizes zero, an empty new
        /// name and both flags false.
        /// </summary>
        void ReciveShareDiskUsageUpdatedNotification(string shareId, long fileSize = 0, ShareActionType action = ShareActionType.Update, string newName = "", bool ignoreDebounce = false, long sizeOnDisk = 0, bool isNeedRecalulation = false);

        event EventHandler<(string Domain, bool shouldOpen, VirtualFileDto virtualFile, CompanyDto companySettings, bool createPublicLinkInClipboard)> CreatePublicLinkNotificationReceived;
        void ReceiveCreatePublicLinkNotification(string Domain, bool shouldOpen, VirtualFileDto virtualFile, CompanyDto companySettings, bool createPublicLinkInClipboard);

        event EventHandler<(string fullPath, string relativePath, bool shouldOpen, string virtualFileName, string userName)> FileConflictNotification;
        void RecieveFileConflictNotification(string fullPath, string relativePath, bool shouldOpen, string virtualFileName, string userName);

        event EventHandler<(string userName, AuthenticationState authenticationState)> BlockedNotificationReceived;
        /// <summary>
        /// The state defaults to Blocked, so callers pass a value only for other conditions.
        /// </summary>
        void RecieveBlockedNotification(string userName, AuthenticationState authenticationState = AuthenticationState.Blocked);

        event EventHandler SharesSyncedNotificationReceived;
        void ReceiveSharesSyncedNotification();
    }
}
