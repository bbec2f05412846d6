using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.WinUI.Interfaces;
using Microsoft.UI.Dispatching;
using Windows.UI.Notifications;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// Service for handling notifications
/// </summary>
public class NotificationHandleService : INotificationHandleService
{
    /// <summary>
    /// _fileMessagesDisabledHandleService service for handling file messages disabled
    /// </summary>
    private readonly IFileMessagesDisabledHandleService _fileMessagesDisabledHandleService;

    /// <summary>
    /// _notificationMappingService service for mapping notifications
    /// </summary>
    private readonly INotificationMappingService _notificationMappingService;

    /// <summary>
    /// Dictionary for storing last notifications by type
    /// </summary>
    private readonly Dictionary<string, (NotificationBase, DateTime)> _lastNotificationsByType;

    /// <summary>
    /// Lock object for synchronization
    /// </summary>
    private readonly object _lock;

    /// <summary>
    /// Threshold for Notifications for 5 seconds
    /// </summary>
    private readonly TimeSpan _threshold;

    /// <summary>
    /// Constructor for initializing NotificationHandleService
    /// </summary>
    /// <param name="fileMessagesDisabledHandleService">Service for handling file messages disabled</param>
    /// <param name="notificationMappingService">Service for mapping notifications</param>
    public NotificationHandleService(IFileMessagesDisabledHandleService fileMessagesDisabledHandleService, INotificationMappingService notificationMappingService)
    {
        // Both dependencies are kept for every call; the service holds no other state than the
        // duplicate-check slot below.
        _fileMessagesDisabledHandleService = fileMessagesDisabledHandleService;
        _notificationMappingService = notificationMappingService;

        // Holds the last shown notification and the time it was recorded, used by the duplicate
        // check.
        _lastNotificationsByType = [];
        // Guards the dictionary, because notifications may arrive from several threads at once.
        _lock = new object();
        // A repeat of the same notification inside this window is dropped; one arriving 5 seconds
        // or more later is shown again.
        _threshold = TimeSpan.FromSeconds(5);
    }

    /// <summary>
    /// Method to show notification on desktop
    /// </summary>
    /// <param name="sender">The sender of the notification</param>
    /// <param name="notification">The notification to be shown</param>
    public void ShowNotificationOnDesktop(object? sender, NotificationBase notification)
    {
        // Check if the notification is a file notification and if file messages are disabled
        if (notification.IsFileNotification() && _fileMessagesDisabledHandleService.FileMessagesDisabled)
        {
            // File notifications are dropped before the duplicate check, so a suppressed one never
            // updates the stored entry.
            return;
        }

        // Check if the notification is a duplicate
        if (CheckIfNotificationIsDuplicate(notification))
        {
            // A duplicate returns before mapping, so no toast is built or shown for it.
            return;
        }

        // Map the notification to a desktop notification
        ToastNotification desktopNotification = _notificationMappingService.MapInternalNotificationToDesktopNotification(in notification);
 
        // Show the notification on the desktop

        var notifier = ToastNotificationManager.CreateToastNotifier();
        // A new notifier is created on each call rather than kept in a field.
        notifier.Show(desktopNotification);
    }

    /// <summary>
    /// Method to check if a notification is duplicate
    /// </summary>
    /// <param name="notification">The notification to be checked</param>
    /// <returns>True if the notification is a duplicate, false otherwise</returns>
    private bool CheckIfNotificationIsDuplicate(NotificationBase notification)
    {
        // The read, compare and write below must happen as one step so two callers cannot both
        // pass as non-duplicates.
        lock (_lock)
        {
            // nameof yields the constant string "notification", so every notification type shares
            // this one entry.
            if (_lastNotificationsByType.TryGetValue(nameof(notification), out (NotificationBase, DateTime) value))
            {
                (NotificationBase, DateTime) lastNotification = value;
                (NotificationBase lastHubNotification, DateTime lastTimestamp) = lastNotification;
        
                // Only a notification equal by == to the stored one counts as a possible repeat;
                // any other replaces the entry and is shown.
                if (lastHubNotification == notification)
                {
                    // Example: stored at 12:00:00, the same one at 12:00:04 is dropped and the
                    // stored time stays, while one at 12:00:05 is shown.
                    if (DateTime.UtcNow - lastTimestamp >= _threshold)
                    {
                        // The timestamp is refreshed only when the repeat is shown, so a stream of
                        // repeats is let through about once every 5 seconds.
                        _lastNotificationsByType[nameof(notification)] = (notification, DateTime.UtcNow);

                        return false;
                    }

                    return true;

                }
                
                _lastNotificationsByType[nameof(notification)] = (notification, DateTime.UtcNow);

                return false;
            }

            // First call only; later calls always find the key and overwrite it.
            _lastNotificationsByType.Add(nameof(notification), (notification, DateTime.UtcNow));
            return false;
        }
    }
}
