/*
 * Builds the entry from fixed values plus the given path and message. It writes the entry through
 * the same UpsetSignalRSessionEvent call the SignalR notice handler uses, then announces it as an
 * Update change. Nothing here reads the file system, so FullPath need not exist. Handle returns
 * true after publishing and false, after logging, on any exception.
 */
using AutoMapper;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using Prism.Events;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Events;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.SessionEvents
{
    #region Command/Query
    /// <summary>
    /// Records a folder download summary, always as a complete DownloadTotalCount entry marked as a
    /// folder.
    /// </summary>
    public class UspertLocalSessionEventDownloadCountCommand : IRequest<bool>
    {
        public string FullPath { get; set; }
        /// <summary>
        /// Stored verbatim as the entry's Message, the only text the entry carries since FileName
        /// is left empty.
        /// </summary>
        public string CustomMessage { get; set; }
    }
    #endregion

    #region Validator
    /// <summary>
    /// Both fields must be non-null; empty strings still pass.
    /// </summary>
    public class UspertLocalSessionEventDownloadFolderCommandValidator : AbstractValidator<UspertLocalSessionEventDownloadCountCommand>
    {
        public UspertLocalSessionEventDownloadFolderCommandValidator()
        {
            RuleFor(x => x.FullPath).NotNull();
            RuleFor(x => x.CustomMessage).NotNull();
        }
    }
    #endregion

    #region Handler

    public class UspertLocalSessionEventDownloadFolderCommandHandler : IRequestHandler<UspertLocalSessionEventDownloadCountCommand, bool>
    {
        private readonly IMapper _mapper;
        private readonly ISessionEventRepository _sessionEventRepository;
        private readonly ILogger<CreateLocalSessionEventCommandHandler> _logger;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Holds the event built by the latest Handle call so the catch block can name it in the
        /// log.
        /// </summary>
        private SessionEvent _sessionEvent;

        public UspertLocalSessionEventDownloadFolderCommandHandler(IMapper mapper, ISessionEventRepository sessionEventRepository, ILogger<CreateLocalSessionEventCommandHandler> logger,
            IEventAggregator eventAggregator)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }
        public async Task<bool> Handle(UspertLocalSessionEventDownloadCountCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _sessionEvent = GenerateSignalRSessionEvent(request);

                // Shares the upsert path with SignalR notices; whether an earlier entry is
                // replaced depends on the repository.
                await _sessionEventRepository.UpsetSignalRSessionEvent(_sessionEvent);

                _logger.LogInformation($"UpsetSignalRSessionEventCommandHandler: Successfully added or updated session event: \"{_sessionEvent.ActionType} - {_sessionEvent.FileName} - {_sessionEvent.ActionStatus}");

                var sessionEventDto = _mapper.Map<SessionEventDto>(_sessionEvent);

                _eventAggregator.GetEvent<SessionEventsChangedEvent>().Publish(
                     new SessionEventsChangedEventMessage
                     {
                         SessionEventDto = sessionEventDto,
                         ActionType = Common.Events.SessionEventChangeAction.Update,
                     });

                return true;
            }
            catch (Exception ex)
            {
                // Null-conditional access because _sessionEvent may still be null if the build
                // step threw.
                _logger.LogError($"UpsetSignalRSessionEventCommandHandler: Failed to add session event: \"{_sessionEvent?.ActionType} - {_sessionEvent?.FileName} - {_sessionEvent?.ActionStatus}. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Unlike the SignalR handler's method of the same name, this one never looks at the file
        /// system, so only the command's two strings vary between entries.
        /// </summary>
        private SessionEvent GenerateSignalRSessionEvent(UspertLocalSessionEventDownloadCountCommand request)
        {
            SessionEvent sessionEvent = new();

            // Creation, start and end times are each read separately from DateTime.Now, so they
            // can differ by a few ticks.
            return new SessionEvent()
            {
                CreationDate = DateTime.Now,
                EndTime = DateTime.Now,
                ActionStatus = Common.Enums.ActionStatus.Complete,
                ActionType = Common.Enums.ActionType.DownloadTotalCount,
                StartTime = DateTime.Now,
                Size = 0,
                Message = request.CustomMessage,
                FileName = string.Empty,
                FilePath = request.FullPath,
                IsFolder = true
            };
        }
    }
    #endregion
}
