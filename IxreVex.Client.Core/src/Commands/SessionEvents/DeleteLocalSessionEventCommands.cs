/*
 * Clears every stored session event in one request. The command carries no data, and the handler
 * returns whatever DeleteAllSessionEvents reports, logging any exception and returning false
 * instead of throwing. No SessionEventsChangedEvent is published, so listeners are not told of the
 * removal by this handler.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.SessionEvents
{
    #region Command/Query
    public class DeleteLocalSessionEventsCommand : IRequest<bool>
    {

    }
    #endregion

    #region Handler
    public class DeleteLocalSessionEventCommandsHandler : IRequestHandler<DeleteLocalSessionEventsCommand, bool>
    {
        private readonly ISessionEventRepository _sessionEventRepository;
        private readonly ILogger<UpdateLocalSessionEventCommandHandler> _logger;

        public DeleteLocalSessionEventCommandsHandler(ISessionEventRepository sessionEventRepository, ILogger<UpdateLocalSessionEventCommandHandler> logger)
        {
            _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        public async Task<bool> Handle(DeleteLocalSessionEventsCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation($"DeleteLocalSessionEventCommandHandler: Deleting session events from db");

                // The result is passed through unchanged; this handler adds no check of its own on
                // what was removed.
                return await _sessionEventRepository.DeleteAllSessionEvents();
            }
            catch (Exception ex)
            {
                _logger.LogError($"DeleteLocalSessionEventCommandHandler: Failed to delete session events: " + ex.Message);
                return false;
            }

        }
    }
    #endregion
}
