/*
 * Moves a stored session event, found by full path and action type, to a new status and publishes
 * the change as an Update. Before the update it asks whether a failed entry already exists for the
 * path relative to the local root folder. A first failure also marks the item in the shell as
 * failed through CustomStateProvider, using the lock flag of the matching local virtual file.
 * Handle returns true only when the repository returned an updated event that is not a repeated
 * failure; exceptions are logged and give false.
 */
using AutoMapper;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using Prism.Events;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Shell;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Events;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.SessionEvents
{

    #region Command/Query
    public class UpdateLocalSessionEventCommand : IRequest<bool>
    {
        public ActionType ActionType { get; set; }
        public ActionStatus ActionStatus { get; set; }
        public string FullPath { get; set; }
    }
    #endregion
    #region Validator
    public class UpdateLocalSessionEventCommandValidator : AbstractValidator<UpdateLocalSessionEventCommand>
    {
        public UpdateLocalSessionEventCommandValidator()
        {
            RuleFor(x => x.ActionType).NotNull();
            RuleFor(x => x.ActionStatus).NotNull();
            RuleFor(x => x.FullPath).NotNull();

        }
    }
    #endregion

    #region Handler

    public class UpdateLocalSessionEventCommandHandler : IRequestHandler<UpdateLocalSessionEventCommand, bool>
    {
        private readonly IMapper _mapper;
        private readonly ISessionEventRepository _sessionEventRepository;
        private readonly ILogger<UpdateLocalSessionEventCommandHandler> _logger;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMediator _mediator;
        private readonly IConfigService _configService;

        public UpdateLocalSessionEventCommandHandler(IMapper mapper, ISessionEventRepository sessionEventRepository, ILogger<UpdateLocalSessionEventCommandHandler> logger,
            IEventAggregator eventAggregator, IMediator mediator, IConfigService configService)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
        }
        public async Task<bool> Handle(UpdateLocalSessionEventCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Example: root C:\Drive and full path C:\Drive\Docs\a.txt give Docs\a.txt, used
                // both for the failed-entry check and for the file query below.
                string relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, request.FullPath);

                // Read before UpdateSessionEventStatus so it reflects the state before this
                // update; both the shell marking and the publish decision below depend on it.
                bool isAlreadyExistFailed = await _sessionEventRepository.CheckIfFailedByMessage(relativePath);

                var sessionEvent = await _sessionEventRepository.UpdateSessionEventStatus(request.FullPath, request.ActionType, request.ActionStatus);

                _logger.LogInformation($"UpdateLocalSessionEventCommandHandler: Successfully updated session event: \"{request.ActionType} - {request.FullPath} - {request.ActionStatus}");

                // Runs before the null check below, so the item is marked failed in the shell even
                // when no session event was found to update.
                if (request.ActionStatus == ActionStatus.Failed && !isAlreadyExistFailed)
                {

                    // Looks the file up by the relative path; if none is found, the lock flag
                    // passed below is false.
                    var fileToBeUpdated = await _mediator.Send(new GetLocalVirtualFileByPathQuery() { Path = relativePath });

                    var provider = new CustomStateProvider();

                    await provider.SetItemStatesAsync(request.FullPath, null == fileToBeUpdated ? false : fileToBeUpdated.IsLocked, isFailed: true);
                }


                // A null result means no event was updated: it is logged as an error, nothing is
                // published and false is returned.
                if (sessionEvent == null)
                {
                    _logger.LogError($"UpdateLocalSessionEventCommandHandler: Failed to update session event: \"{request.ActionType} - {request.FullPath} - {request.ActionStatus}");
                    return false;
                }

                //should not publish failed event if it is already exist to avoid UI duplicate 
                if (isAlreadyExistFailed && request.ActionStatus == ActionStatus.Failed)
                {
                    _logger.LogWarning($"UpdateLocalSessionEventCommandHandler: Failed state already exist to update session event: \"{request.ActionType} - {request.FullPath} - {request.ActionStatus}");
                    // The new status is already saved; only the publish is skipped and false is
                    // returned.
                    return false;
                }

                var sessionEventDto = _mapper.Map<SessionEventDto>(sessionEvent);
                // This handler always publishes Update, never Create.
                _eventAggregator.GetEvent<SessionEventsChangedEvent>().Publish(
                    new SessionEventsChangedEventMessage { SessionEventDto = sessionEventDto, ActionType = SessionEventChangeAction.Update });

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"UpdateLocalSessionEventCommandHandler: Failed to update session event: \"{request.ActionType} - {request.FullPath} - {request.ActionStatus}. {ex.Message}", ex);
                return false;
            }
        }
    }

    #endregion
}
