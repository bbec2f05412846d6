/*
 * Describes a file conflict. Both paths, the virtual file name and the user name are required;
 * ShouldOpen defaults to false.
 */
using MediatR;

namespace IxreVex.Client.Core.Controls.Notifications;

public class FileConflictNotification : INotification
{
    public required string FullPath { get; set; }
    public required string RelativePath { get; set; }
    public bool ShouldOpen { get; set; }
    public required string VirtualFileName { get; set; }
    public required string UserName { get; set; }
}
