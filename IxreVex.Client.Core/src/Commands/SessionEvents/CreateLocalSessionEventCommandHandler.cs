/*
 * Builds a session event from a local file-system action, stores it through the session event
 * repository and publishes a SessionEventsChangedEvent so listeners can show it. Before storing,
 * Handle asks the repository whether a failed entry already exists for the path relative to the
 * cloud drive's local root folder. When the new event is itself a failure and such an entry
 * exists, the event is still stored but not published, and Handle returns false.
 * GenerateSessionEvent reads the file system for folder status and size. Any exception is logged
 * and turned into false rather than thrown.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using Prism.Events;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Events;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.SessionEvents
{
    #region Command/Query

    #endregion
    #region Validator

    #endregion

    #region Handler

    public class CreateLocalSessionEventCommandHandler : IRequestHandler<CreateLocalSessionEventCommand, bool>
    {
        private readonly IMapper _mapper;
        private readonly ISessionEventRepository _sessionEventRepository;
        private readonly ILogger<CreateLocalSessionEventCommandHandler> _logger;
        private readonly IEventAggregator _eventAggregator;
        private readonly IConfigService _configService;
        /// <summary>
        /// Holds the event built by the latest Handle call so the catch block can name it in its
        /// log message.
        /// </summary>
        private SessionEvent _sessionEvent;

        public CreateLocalSessionEventCommandHandler(IMapper mapper, ISessionEventRepository sessionEventRepository, ILogger<CreateLocalSessionEventCommandHandler> logger,
            IEventAggregator eventAggregator, IConfigService configService)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
        }
        public async Task<bool> Handle(CreateLocalSessionEventCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _sessionEvent = GenerateSessionEvent(request);

                var relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, request.FullPath);

                // Queried before AddSessionEvent so the answer reflects entries that existed
                // before this one was stored.
                bool isAlreadyExistFailed = await _sessionEventRepository.CheckIfFailedByMessage(relativePath);

                var shouldCheckFailed = true;
                // When the file or folder name is one that IsDefaultNewFolderName accepts,
                // AddSessionEvent is told not to check for failed entries.
                if (Common.Helpers.WindowsFolderNames.IsDefaultNewFolderName(Path.GetFileName(request.FullPath)))
                {
                    shouldCheckFailed = false;
                }


                // The returned flag picks the change action published below: true gives Create,
                // false gives Update.
                var isExist = await _sessionEventRepository.AddSessionEvent(_sessionEvent, shouldCheckFailed);

                _logger.LogInformation($"CreateLocalSessionEventCommandHandler: Successfully added session event: \"{_sessionEvent.ActionType} - {_sessionEvent.FileName} - {_sessionEvent.ActionStatus}");

                //should not publish failed event if it is already exist to avoid UI duplicate
                if (isAlreadyExistFailed && request.ActionStatus == ActionStatus.Failed)
                {
                    _logger.LogWarning($"CreateLocalSessionEventCommandHandler: Failed state already exist to add session event: \"{request.ActionType} - {request.FullPath} - {request.ActionStatus}");
                    // The event is already stored at this point; only the publish is skipped, and
                    // false tells the caller so.
                    return false;
                }

                var sessionEventDto = _mapper.Map<SessionEventDto>(_sessionEvent);


                _eventAggregator.GetEvent<SessionEventsChangedEvent>().Publish(
                               new SessionEventsChangedEventMessage
                               {
                                   SessionEventDto = sessionEventDto,
                                   ActionType = isExist ? SessionEventChangeAction.Create : SessionEventChangeAction.Update,
                               });


                return true;
            }
            catch (Exception ex)
            {
                // Null-conditional access because GenerateSessionEvent may have thrown before the
                // field was set.
                _logger.LogError($"CreateLocalSessionEventCommandHandler: Failed to add session event: \"{_sessionEvent?.ActionType} - {_sessionEvent?.FileName} - {_sessionEvent?.ActionStatus}. {ex.Message}");
                return false;
            }
        }

        private SessionEvent GenerateSessionEvent(CreateLocalSessionEventCommand request)
        {
            bool isFolder = Directory.Exists(request?.FullPath);
            string fileName = Path.GetFileName(request.FullPath);
            string extension = Path.GetExtension(request.FullPath);
            bool isFilePathExist = File.Exists(request.FullPath);
            long size = 0;
            // For a folder, FileInfo.Length throws because the path is a directory, so the catch
            // leaves folders at size 0; a path that exists as neither keeps 0 without trying.
            if (isFolder || isFilePathExist)
            {
                try
                {
                    var fileInfo = new FileInfo(request?.FullPath);
                    size = fileInfo.Length;
                }
                catch
                {
                    size = 0;
                }
            }

            var relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, request.FullPath);

            // For Move with a custom message, the shown name comes from the last
            // segment of that message instead of the path.
            var tempFileName = request.ActionType == ActionType.Move && !string.IsNullOrEmpty(request?.CustomMessage) ? Path.GetFileName(request.CustomMessage) : fileName;

            // IsFolder is also true for any path with no extension, so an existing file named
            // README is stored as a folder; Message falls back to the relative path when
            // CustomMessage is null or empty.
            return new SessionEvent()
            {
                CreationDate = DateTime.Now,
                ActionStatus = request.ActionStatus,
                ActionType = request.ActionType,
                StartTime = DateTime.Now,
                Size = size,
                Message = string.IsNullOrEmpty(request.CustomMessage) ? relativePath : request.CustomMessage,
                FileName = tempFileName,
                FilePath = request.FullPath,
                IsFolder = isFolder || String.IsNullOrEmpty(extension)
            };
        }
    }
    #endregion
}
