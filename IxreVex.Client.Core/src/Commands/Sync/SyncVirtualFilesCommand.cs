/*
 * A MediatR request with no response value, carrying an optional share id and boolean options for
 * its handler.
 */
using MediatR;

namespace IxreVex.Client.Core.Controls.Commands.Sync;

public class SyncVirtualFilesCommand : IRequest
{
    public SyncVirtualFilesCommand()
    {
    }

    /// <summary>
    /// Nullable and not set by the constructor, so it stays null unless assigned; every flag below
    /// starts as false.
    /// </summary>
    public string? ShareId { get; set; }
    public bool HandleCatchup { get; set; }
    public bool SyncLocalVirtualFiles { get; set; }
    public bool OnlySubShares { get; set; }
    public bool AddNewShare { get; set; }
    public bool ShowNotification { get; set; }
}
