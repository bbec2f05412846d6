/*
 * Fetches one page of the current session's events, optionally filtered by action statuses and
 * action types. The handler only forwards the request's four values to the session event
 * repository, which does the paging and filtering.
 */
using MediatR;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.SessionEvents
{
    public class GetCurrentSessionEventsQuery : IRequest<IEnumerable<SessionEvent>>
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public List<ActionStatus>? ActionStatuses { get; set; }
        public List<ActionType>? ActionTypes { get; set; }
    }
    public class GetCurrentSessionEventsQueryHandler : IRequestHandler<GetCurrentSessionEventsQuery, IEnumerable<SessionEvent>>
    {
        private readonly ISessionEventRepository _sessionEventRepository;

        public GetCurrentSessionEventsQueryHandler(ISessionEventRepository sessionEventRepository)
        {
            _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));
        }

        public async Task<IEnumerable<SessionEvent>> Handle(GetCurrentSessionEventsQuery request, CancellationToken cancellationToken)
        {
            // The arguments are forwarded in the repository's order: page number, page size,
            // statuses, types. Filters left null are passed on as null.
            return await _sessionEventRepository.GetCurrentSessionEvents(request.PageNumber, request.PageSize, request.ActionStatuses, request.ActionTypes);
        }
    }
}
