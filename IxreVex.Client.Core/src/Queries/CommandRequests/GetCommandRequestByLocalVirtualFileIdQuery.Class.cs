/*
 * A MediatR request that carries a local virtual file ID and a virtual file ID, and expects a
 * CommandRequest in reply.
 */
using MediatR;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Queries.CommandRequests
{
    public class GetCommandRequestByLocalVirtualFileIdQuery : IRequest<CommandRequest>
    {
        public string LocalVirtualFileId { get; set; } 
        public string VirtualFileId { get; set; } 
    }
}
