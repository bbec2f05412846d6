/*
 * Counts the pages of current-session events: the handler passes the page size and the optional
 * status and type filters unchanged to the session event repository and returns the integer it
 * computes. Give GetCurrentSessionEventsQuery the same page size and filters so that the page
 * numbers it accepts match this count.
 */
using MediatR;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.SessionEvents
{
    public class GetCurrentSessionEventsPagesNumberQuery : IRequest<int>
    {
        public int PageSize { get; set; }
        public List<ActionStatus>? ActionStatuses { get; set; }
        public List<ActionType>? ActionTypes { get; set; }
    }

    public class GetCurrentSessionEventsPagesNumberQuerryHandler : IRequestHandler<GetCurrentSessionEventsPagesNumberQuery, int>
    {
        private readonly ISessionEventRepository _sessionEventRepository;

        public GetCurrentSessionEventsPagesNumberQuerryHandler(ISessionEventRepository sessionEventRepository)
        {
            // Fails at construction, not at the first request, when dependency injection supplies
            // no repository.
            _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));
        }

        public async Task<int> Handle(GetCurrentSessionEventsPagesNumberQuery request, CancellationToken cancellationToken)
        {
            // PageSize is not checked here, so a zero or negative value reaches the repository as
            // given.
            return await _sessionEventRepository.GetCurrentSessionEventsPagesNumber(request.PageSize, request.ActionStatuses, request.ActionTypes);
        }
    }
}
