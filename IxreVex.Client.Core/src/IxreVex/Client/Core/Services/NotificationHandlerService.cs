using System;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Core.Interfaces;

namespace IxreVex.Client.Core.Services
{
    /// <summary>
    /// Service responsible for handling notification-related events triggered by various operations.
    /// </summary>
    public class NotificationHandlerService : INotificationHandlerService
    {
        #region Events

        /// <summary>
        /// Event triggered when a share disk usage updated notification is received.
        /// </summary>
        public event EventHandler<(string shareId, long fileSize, ShareActionType action, string newName, bool ignoreDebounce, long sizeOnDisk, bool isNeedRecalulation)>
            ShareDiskUsageUpdatedNotificationReceived;

        /// <summary>
        /// Event triggered when a public link notification is received.
        /// </summary>
        public event EventHandler<(string Domain,
                                   bool shouldOpen,
                                   VirtualFileDto virtualFile,
                                   CompanyDto companySettings,
                                   bool createPublicLinkInClipboard)> CreatePublicLinkNotificationReceived;

        /// <summary>
        /// Event triggered when a file conflict notification is received.
        /// </summary>
        public event EventHandler<(string fullPath, string relativePath, bool shouldOpen, string virtualFileName, string userName)>
            FileConflictNotification;

        /// <summary>
        /// Event triggered when a blocked notification is received.
        /// </summary>
        public event EventHandler<(string userName, AuthenticationState authenticationState)> BlockedNotificationReceived;

        /// <summary>
        /// Event triggered when shares are synced from the server.
        /// </summary>
        public event EventHandler SharesSyncedNotificationReceived;

        #endregion Events

        #region Methods

        /// <summary>
        /// Notifies recipients of a share disk usage update.
        /// </summary>
        /// <param name="shareId">The ID of the share</param>
        /// <param name="fileSize">Size of the file (default: 0)</param>
        /// <param name="action">Type of share action (default: Default)</param>
        /// <param name="newName">New name for renamed shares (default: empty string)</param>
        /// <param name="ignoreDebounce">Whether to ignore debounce (default: false)</param>
        /// <param name="sizeOnDisk">Size on disk (default: 0)</param>
        /// <param name="isNeedRecalulation">Whether recalculation is needed (default: false)</param>
        public void ReciveShareDiskUsageUpdatedNotification(string shareId, long fileSize = 0, ShareActionType action = ShareActionType.Update, string newName = "", bool ignoreDebounce = false, long sizeOnDisk = 0, bool isNeedRecalulation = false)
        {
            // Invoking through ?. means nothing happens when no subscriber is attached; handlers
            // run synchronously on the caller's thread.
            ShareDiskUsageUpdatedNotificationReceived?.Invoke(this, (shareId, fileSize, action, newName, ignoreDebounce, sizeOnDisk, isNeedRecalulation));
        }

        /// <summary>
        /// Notifies recipients of a new public link creation
        /// </summary>
        /// <param name="shouldOpen">Whether the public link page should be opened</param>
        /// <param name="virtualFile">The virtual file details</param>
        /// <param name="companySettings">The company settings</param>
        /// <param name="createPublicLinkInClipboard">Whether public link creation should be put into clipboard or allow sending via email</param>
        public void ReceiveCreatePublicLinkNotification(string domain,
                                                        bool shouldOpen,
                                                        VirtualFileDto virtualFile,
                                                        CompanyDto companySettings,
                                                        bool createPublicLinkInClipboard)
        {
            // Values are passed through unchanged; subscribers decide whether to open the link
            // page or use the clipboard.
            CreatePublicLinkNotificationReceived?.Invoke(this, (domain, shouldOpen, virtualFile, companySettings, createPublicLinkInClipboard));
        }

        /// <summary>
        /// Notifies recipients of a file conflict notification.
        /// </summary>
        /// <param name="fullPath">The full path of the conflicting file.</param>
        /// <param name="relativePath">The relative path of the conflicting file.</param>
        /// <param name="shouldOpen">Whether file should be opened.</param>
        /// <param name="virtualFileName">The virtual file name.</param>
        /// <param name="userName">The user name.</param>
        public void RecieveFileConflictNotification(string fullPath, string relativePath, bool shouldOpen, string virtualFileName, string userName)
        {
            // The tuple order here must match the event's declared tuple order, since subscribers
            // read fields by name from it.
            FileConflictNotification?.Invoke(this, (fullPath, relativePath, shouldOpen, virtualFileName, userName));
        }

        /// <summary>
        /// Notifies recipients of a blocked notification.
        /// </summary>
        /// <param name="authenticationState">The authentication state that indicates why the user was blocked.</param>
        public void RecieveBlockedNotification(string userName, AuthenticationState authenticationState = AuthenticationState.Blocked)
        {
            // Defaults to Blocked when the caller gives no state, so subscribers always receive a
            // reason.
            BlockedNotificationReceived?.Invoke(this, (userName, authenticationState));
        }

        /// <summary>
        /// Notifies recipients that shares have been synced from the server.
        /// </summary>
        public void ReceiveSharesSyncedNotification()
        {
            // Carries no data; subscribers must reload shares themselves.
            SharesSyncedNotificationReceived?.Invoke(this, EventArgs.Empty);
        }

        #endregion Methods
    }
}
