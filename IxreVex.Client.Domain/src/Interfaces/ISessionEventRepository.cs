/*
 * Declares asynchronous reads and updates for SessionEvent entities. It looks events up by
 * ActionStatus, ActionType, full path or message, and reads the current session in pages.
 */
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Domain.Interfaces;

public interface ISessionEventRepository
{
    /// <summary>
    /// pageNumber and pageSize pick the slice. GetCurrentSessionEventsPagesNumber takes the same
    /// pageSize and filters, so pass matching values to keep page numbers consistent.
    /// </summary>
    Task<List<SessionEvent>?> GetCurrentSessionEvents(int pageNumber, int pageSize, List<ActionStatus> actionStatus, List<ActionType> actionTypes = null);
    Task<int> GetCurrentSessionEventsPagesNumber(int pageSize, List<ActionStatus> actionStatus = null, List<ActionType> actionTypes = null);
    /// <summary>
    /// The flag defaults to false and decides whether an incomplete existing event may be replaced.
    /// </summary>
    Task<bool> AddSessionEvent(SessionEvent sessionEvent, bool replaceIncompletedExistingEvent = false);
    Task<SessionEvent> UpdateSessionEventStatus(string fullPath, ActionType actionType, ActionStatus actionStatus);
    Task<bool> DeleteAllSessionEvents();
    Task<bool> CheckIfFailedByMessage(string message);
    Task<SessionEvent> GetSessionEvent(ActionType actionType, ActionStatus actionStatus, string fullPath);
    Task DeleteSessionEvent(SessionEvent sessionEvent);
    Task<List<SessionEvent>?> GetCurrentSessionEventsByActionStatus(ActionStatus actionStatus, List<ActionType>? actionTypes = null);
    Task UpsetSignalRSessionEvent(SessionEvent sessionEvent);
}
