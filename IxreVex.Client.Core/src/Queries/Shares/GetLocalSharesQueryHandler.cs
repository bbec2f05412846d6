/*
 * Answers GetLocalSharesQuery by returning every share the share repository holds and logging how
 * many there were. A failure is logged with its message and then rethrown, so the caller still
 * sees the original exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Shares
{
    public class GetLocalSharesQueryHandler : IRequestHandler<GetLocalSharesQuery, IEnumerable<Share>>
    {
        private readonly IShareRepository _shareRepository;
        private readonly ILogger<GetLocalSharesQueryHandler> _logger;

        public GetLocalSharesQueryHandler(IShareRepository shareRepository, ILogger<GetLocalSharesQueryHandler> logger)
        {
            _shareRepository = shareRepository;
            _logger = logger;
        }
        public async Task<IEnumerable<Share>> Handle(GetLocalSharesQuery request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Handling GetLocalSharesQuery to retrieve shares.");

                var shares = await _shareRepository.GetShares();

                // Count() walks the sequence. If the repository returns a deferred query, it is
                // enumerated here and again by the caller.
                _logger.LogInformation($"Successfully retrieved {shares.Count()} shares.");

                return shares;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while handling GetLocalSharesQuery. Exception: " + ex.Message);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
