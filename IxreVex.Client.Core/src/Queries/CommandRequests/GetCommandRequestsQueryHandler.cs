/*
 * MediatR handler that returns the repository's full command-request list as is. cancellationToken
 * is not forwarded to the repository.
 */
using MediatR;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.CommandRequests;

public class GetCommandRequestsQueryHandler : IRequestHandler<GetCommandRequestsQuery, List<CommandRequest>>
{
    private readonly ICommandRequestRepository _commandRequestRepository;

    public GetCommandRequestsQueryHandler(ICommandRequestRepository commandRequestRepository)
    {
        _commandRequestRepository = commandRequestRepository;
    }

    public async Task<List<CommandRequest>> Handle(GetCommandRequestsQuery request, CancellationToken cancellationToken)
    {
       return await _commandRequestRepository.GetCommandRequests();
    }
}
