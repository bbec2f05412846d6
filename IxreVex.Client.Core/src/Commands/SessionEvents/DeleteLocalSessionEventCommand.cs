/*
 * Removes one stored session event matched by action type, status and full path. The validator
 * requires ActionType and FullPath to be non-null. The handler looks the event up and deletes it
 * only when the repository finds a match; repository exceptions are not caught here.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Domain.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.SessionEvents
{

    #region Command
    public class DeleteLocalSessionEventCommand : IRequest
    {
        public ActionType ActionType { get; set; }
        public ActionStatus ActionStatus { get; set; }
        public string FullPath { get; set; }
    }
    #endregion
    #region Validator
    public class DeleteLocalSessionEventCommandValidator : AbstractValidator<DeleteLocalSessionEventCommand>
    {
        public DeleteLocalSessionEventCommandValidator()
        {
            RuleFor(x => x.ActionType).NotNull();
            RuleFor(x => x.FullPath).NotNull();

        }
    }
    #endregion

    #region Handler
    public class DeleteLocalSessionEventCommandHandler : IRequestHandler<DeleteLocalSessionEventCommand>
    {
        private readonly ISessionEventRepository _sessionEventRepository;
        private readonly ILogger<DeleteLocalSessionEventCommandHandler> _logger;

        public DeleteLocalSessionEventCommandHandler(ISessionEventRepository sessionEventRepository, ILogger<DeleteLocalSessionEventCommandHandler> logger)
        {
            _sessionEventRepository = sessionEventRepository;
            _logger = logger;
        }
        public async Task Handle(DeleteLocalSessionEventCommand request, CancellationToken cancellationToken)
        {
            var sessionEvent = await _sessionEventRepository.GetSessionEvent(request.ActionType, request.ActionStatus, request.FullPath);
            // A null lookup result is a silent no-op, with nothing logged and nothing deleted.
            if (sessionEvent != null)
            {
                // Unlike the create and update handlers, deleting publishes no
                // SessionEventsChangedEvent, so listeners are not told here.
                await _sessionEventRepository.DeleteSessionEvent(sessionEvent);
                _logger.LogInformation($"DeleteLocalSessionEventCommandHandler: Successfully delete session event: \"{sessionEvent.ActionType} - {sessionEvent.FileName} - {sessionEvent.ActionStatus}");
            }
        }
    }

    #endregion
}
