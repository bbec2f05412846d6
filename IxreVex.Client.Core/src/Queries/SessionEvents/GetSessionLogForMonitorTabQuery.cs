/*
 * Builds the monitor-tab summary from six status-and-type lookups on the current session's events,
 * awaited one after another: failed uploads, pending uploads, pending downloads, the file now
 * uploading, the file now downloading, and the last completed SignalR change. Create, Update and
 * Rename together count as uploads, and Download alone counts as a download. Each lookup fills its
 * own MonitorDto fields, and a lookup with no matches leaves those fields at their defaults.
 */
using MediatR;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.SessionEvents
{
    /// <summary>
    /// Has no parameters, because every value is read from the current session's events.
    /// </summary>
    public class GetSessionLogForMonitorTabQuery: IRequest<MonitorDto>
    {
    }
    public class GetSessionLogForMonitorTabQueryHandler : IRequestHandler<GetSessionLogForMonitorTabQuery, MonitorDto>
    {
        private readonly ISessionEventRepository _sessionEventRepository;

        public GetSessionLogForMonitorTabQueryHandler(ISessionEventRepository sessionEventRepository)
        {
            _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));
        }

        public async Task<MonitorDto> Handle(GetSessionLogForMonitorTabQuery request, CancellationToken cancellationToken)
        {
            MonitorDto monitorDto = new MonitorDto();

            var sessionEventErrors = await _sessionEventRepository
                .GetCurrentSessionEventsByActionStatus(ActionStatus.Failed, new List<ActionType>() { ActionType.Create, ActionType.Update, ActionType.Rename });

            // The results are sorted here by StartTime, newest first, so the reported failure is
            // the latest one whatever order the repository returns.
            SessionEvent? lastFailedSessionEvent = sessionEventErrors.OrderByDescending(f => f.StartTime).FirstOrDefault();

            if (lastFailedSessionEvent != null)
            {
                monitorDto.LastFailedFileName = lastFailedSessionEvent.FileName;
                monitorDto.LastFailedFileDateTime = lastFailedSessionEvent.StartTime;
                // The count is set only inside this branch, so with no failures it stays at its
                // default, as do the name and the time.
                monitorDto.TotalFailedFilesCount = sessionEventErrors.Count;
            }

            var filesWaitingForUplaod = await _sessionEventRepository
               .GetCurrentSessionEventsByActionStatus(ActionStatus.Pending, new List<ActionType>() { ActionType.Create, ActionType.Update, ActionType.Rename });

            if (filesWaitingForUplaod != null)
            {
                monitorDto.FilesWaitingForUploadCount = filesWaitingForUplaod.Count;
            }

            var filesWaitingForDownload = await _sessionEventRepository
               .GetCurrentSessionEventsByActionStatus(ActionStatus.Pending, new List<ActionType>() { ActionType.Download});
            if (filesWaitingForDownload != null)
            {
                monitorDto.FilesWaitingForDownloadCount = filesWaitingForDownload.Count;
            }

            var currentSessionEventUploading = await _sessionEventRepository
               .GetCurrentSessionEventsByActionStatus(ActionStatus.InProgress, new List<ActionType>() { ActionType.Create, ActionType.Update, ActionType.Rename });

            if (currentSessionEventUploading != null && currentSessionEventUploading.Count > 0)
            {
                // Unlike the failure lookup, this one is not sorted: First() takes whichever
                // in-progress upload the repository lists first.
                monitorDto.CurrentUploadingdFileName = currentSessionEventUploading.First().FileName;
            }

            var currentSessionEventDownloading = await _sessionEventRepository
               .GetCurrentSessionEventsByActionStatus(ActionStatus.InProgress, new List<ActionType>() { ActionType.Download });

            if (currentSessionEventDownloading != null && currentSessionEventDownloading.Count > 0)
            {
                monitorDto.CurrentDownlodingFileName = currentSessionEventDownloading.First().FileName;
            }

            var lastRecivedIncomingChangesEvents = await _sessionEventRepository
               .GetCurrentSessionEventsByActionStatus(ActionStatus.Complete, new List<ActionType>() { ActionType.SignalR });

            if (lastRecivedIncomingChangesEvents != null && lastRecivedIncomingChangesEvents.Count > 0)
            {
                // The message is read as a file name, a space, then the user. It is split at the
                // last space so that file names containing spaces survive.
                var message = lastRecivedIncomingChangesEvents.First().Message;
                var lastSpaceIndex = message.LastIndexOf(' ');
                if (lastSpaceIndex == -1)
                {
                    monitorDto.LastIncomingChangeFromSignalRFileName = message;
                }
                else
                {
                    // Example: for the message "Q3 plan.xlsx someone", lastSpaceIndex is 12, so
                    // the file name is "Q3 plan.xlsx" and the user is "someone". A message with no
                    // space becomes the file name, and the user field is left unset.
                    monitorDto.LastIncomingChangeFromSignalRFileName = message.Substring(0, lastSpaceIndex);
                    monitorDto.LastIncomingChangeFromSignalREmailUser = message.Substring(lastSpaceIndex + 1);
                }
            }
            return monitorDto;
        }
    }
}
