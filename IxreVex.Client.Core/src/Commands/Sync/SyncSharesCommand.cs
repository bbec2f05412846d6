/*
 * A MediatR request with no response value that carries two boolean sync options.
 */
using MediatR;

namespace IxreVex.Client.Core.Controls.Commands.Sync;

public class SyncSharesCommand : IRequest
{
    public bool ForceSyncVirtualFile { get; set; }
    public bool MarkAllSharesForScan { get; set; }
}
