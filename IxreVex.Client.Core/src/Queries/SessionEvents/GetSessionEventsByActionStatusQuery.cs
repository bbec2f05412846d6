/*
 * Returns the current session's events that have one required action status, optionally narrowed
 * to a set of action types. The handler calls the same repository method that the monitor-tab
 * query uses for each of its counts.
 */
using MediatR;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.SessionEvents
{
    public class GetSessionEventsByActionStatusAndActionTypesQuery : IRequest<IEnumerable<SessionEvent>>
    {
        public ActionStatus ActionStatus { get; set; }
        /// <summary>
        /// Nullable, so a caller can send only a status. Whatever null means for the type filter is
        /// decided by the repository.
        /// </summary>
        public List<ActionType> ? ActionTypes { get; set; }

    }

    public class GetSessionEventsByActionStatusQueryHandler : IRequestHandler<GetSessionEventsByActionStatusAndActionTypesQuery, IEnumerable<SessionEvent>>
    {
        private readonly ISessionEventRepository _sessionEventRepository;

        public GetSessionEventsByActionStatusQueryHandler(ISessionEventRepository sessionEventRepository)
        {
            _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));
        }

        public async Task<IEnumerable<SessionEvent>> Handle(GetSessionEventsByActionStatusAndActionTypesQuery request, CancellationToken cancellationToken)
        {
            // The status is a non-nullable enum, so an unset query still filters on that enum's
            // default value.
            return await _sessionEventRepository.GetCurrentSessionEventsByActionStatus(request.ActionStatus, request.ActionTypes);
        }
    }
}
