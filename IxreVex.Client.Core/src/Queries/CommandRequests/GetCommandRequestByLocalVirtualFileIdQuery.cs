/*
 * Two ids tried in turn: LocalVirtualFileId first, then VirtualFileId.
 */
using MediatR;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Queries.CommandRequests;

public record GetCommandRequestByLocalVirtualFileIdQuery : IRequest<CommandRequest?>
{
    public string LocalVirtualFileId { get; set; }
    public string VirtualFileId { get; set; }
}
