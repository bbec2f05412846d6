/*
 * MediatR handler that looks up one command request, falling back to a second id when the first
 * lookup finds nothing.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.CommandRequests;

public class GetCommandRequestByLocalVirtualFileIdQueryHandler : IRequestHandler<GetCommandRequestByLocalVirtualFileIdQuery, CommandRequest?>
{
    private readonly ICommandRequestRepository _commandRequestRepository;

    public GetCommandRequestByLocalVirtualFileIdQueryHandler(ICommandRequestRepository commandRequestRepository)
    {
        _commandRequestRepository = commandRequestRepository;
    }

    public async Task<CommandRequest?> Handle(GetCommandRequestByLocalVirtualFileIdQuery request, CancellationToken cancellationToken)
    {
        var result = await _commandRequestRepository.GetCommandRequestByLocalVirtualFileId(request.LocalVirtualFileId);

        if (result is null)
        {
            // The fallback passes VirtualFileId to the same repository method. The result is null
            // only when both lookups return null.
            result = await _commandRequestRepository.GetCommandRequestByLocalVirtualFileId(request.VirtualFileId);
        }

        return result;
    }
}
