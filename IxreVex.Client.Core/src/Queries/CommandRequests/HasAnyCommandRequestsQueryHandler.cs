/*
 * MediatR handler that answers HasAnyCommandRequestsQuery by passing FullPath straight to the
 * repository and returning its answer.
 */
using MediatR;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.CommandRequests;

public class HasAnyCommandRequestsQueryHandler : IRequestHandler<HasAnyCommandRequestsQuery, bool>
{
    private readonly ICommandRequestRepository _repository;

    public HasAnyCommandRequestsQueryHandler(ICommandRequestRepository repository)
    {
        _repository = repository;
    }

    public async Task<bool> Handle(HasAnyCommandRequestsQuery request, CancellationToken cancellationToken)
    {
        return await _repository.HasAnyCommandRequests(request.FullPath);
    }
}
