/*
 * Describes a change to a share's disk usage. Only ShareId is required; sizes default to zero,
 * NewName to empty, both flags to false, and Action to the enum's zero value.
 */
using MediatR;
using IxreVex.Client.Common.Enums.Shares;

namespace IxreVex.Client.Core.Controls.Notifications;

public class ShareDiskUsageUpdatedNotification : INotification
{
    public required string ShareId { get; set; }

    public long FileSize { get; set; }
    public ShareActionType Action { get; set; }
    public string NewName { get; set; } = "";
    public bool IgnoreDebounce { get; set; }
    public long SizeOnDisk { get; set; }
    public bool IsNeedRecalculation { get; set; } = false;
}
