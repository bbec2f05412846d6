/*
 * Records a server notice as a session event of type SignalR with status Complete, upserts it
 * through UpsetSignalRSessionEvent and publishes an Update change message.
 * GenerateSignalRSessionEvent chooses between two shapes. With no path it keeps the caller's
 * FileName and size 0; with a path it takes the name from the path and the size from the file
 * system. Handle returns true once the message is published and false, after logging, on any
 * exception.
 */
using AutoMapper;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using Prism.Events;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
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
    /// A server notice that is written to the log as a complete SignalR entry.
    /// </summary>
    public class UpsertLocalSessionEventSignalRCommand : IRequest<bool>
    {
        public string FullPath { get; set; }
        public string CustomMessage { get; set; }
        /// <summary>
        /// Used only when FullPath is null or empty; otherwise the stored name comes from the path.
        /// </summary>
        public string FileName { get; set; }
    }
    #endregion

    #region Validator
    /// <summary>
    /// NotNull still lets an empty FullPath through, which the handler stores as a path-less
    /// notice.
    /// </summary>
    public class UpsertLocalSessionEventSignalRCommandValidator : AbstractValidator<UpsertLocalSessionEventSignalRCommand>
    {
        public UpsertLocalSessionEventSignalRCommandValidator()
        {
            RuleFor(x => x.FullPath).NotNull();
            RuleFor(x => x.CustomMessage).NotNull();
        }
    }
    #endregion

    #region Handler

    public class UpsertLocalSessionEventSignalRCommandHandler : IRequestHandler<UpsertLocalSessionEventSignalRCommand, bool>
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

        public UpsertLocalSessionEventSignalRCommandHandler(IMapper mapper, ISessionEventRepository sessionEventRepository, ILogger<CreateLocalSessionEventCommandHandler> logger,
            IEventAggregator eventAggregator)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }
        public async Task<bool> Handle(UpsertLocalSessionEventSignalRCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _sessionEvent = GenerateSignalRSessionEvent(request);

                // Whether this inserts or replaces an entry is decided by the repository; the
                // published action is Update either way.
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
                // Null-conditional access because the build step may have thrown before the field
                // was assigned.
                _logger.LogError($"UpsetSignalRSessionEventCommandHandler: Failed to add session event: \"{_sessionEvent?.ActionType} - {_sessionEvent?.FileName} - {_sessionEvent?.ActionStatus}. {ex.Message}");
                return false;
            }
        }

        private SessionEvent GenerateSignalRSessionEvent(UpsertLocalSessionEventSignalRCommand request)
        {
            SessionEvent sessionEvent = new();

            // An empty path skips every file-system lookup: IsFolder is false, size is 0, and
            // FileName comes from the request.
            if (string.IsNullOrEmpty(request.FullPath))
            {
                return new SessionEvent()
                {
                    CreationDate = DateTime.Now,
                    EndTime = DateTime.Now,
                    ActionStatus = Common.Enums.ActionStatus.Complete,
                    ActionType = Common.Enums.ActionType.SignalR,
                    StartTime = DateTime.Now,
                    Size = 0,
                    Message = request.CustomMessage,
                    FileName = request.FileName,
                    FilePath = request.FullPath,
                    IsFolder = false
                };
            }

            bool isFolder = System.IO.Directory.Exists(request?.FullPath);

            // FileInfo.Length throws for a missing file, so a missing file is stored with size 0.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(request?.FullPath);
            // Name is the last path segment, so C:\Drive\Docs\a.txt gives a.txt and a folder path
            // gives the folder's name.
            string fileName = fileInfo.Name;

            // Start, end and creation times are each read from DateTime.Now in local time, so the
            // entry shows as finished when written; size is 0 for a folder or a missing file, else
            // the file's length.
            return new SessionEvent()
            {
                CreationDate = DateTime.Now,
                EndTime = DateTime.Now,
                ActionStatus = Common.Enums.ActionStatus.Complete,
                ActionType = Common.Enums.ActionType.SignalR,
                StartTime = DateTime.Now,
                Size = isFolder || !fileInfo.Exists ? 0 : fileInfo.Length,
                Message = request.CustomMessage,
                FileName = fileName,
                FilePath = request.FullPath,
                IsFolder = isFolder
            };
        }
    }
    #endregion
}
