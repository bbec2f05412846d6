/*
 * Stores and queries file-action session events through Entity Framework Core, and each public
 * method opens its own service scope and context, so entities are not tracked from one call to the
 * next. The paged list and its page count use the same filter: a 12-hour window on CreationDate, a
 * status filter and a type filter. When no types are given, the type filter hides SignalR and
 * BulkFilesMove rows. Status changes go through a private lookup by path and type that skips
 * Complete rows, then stamp StartTime and EndTime according to the new status.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Data;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Domain.Repositories;

public class SessionEventRepository : BaseRepository, ISessionEventRepository
{
    /// <summary>
    /// Length of the look-back window used by the list, count and by-status queries.
    /// </summary>
    private const int SessionLengthInHours = 12;
    private const int DefaultPageSize = 20;

    private readonly IServiceScopeFactory _scopeFactory;

    public SessionEventRepository(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async Task<List<SessionEvent>> GetCurrentSessionEvents(int pageNumber = 1, int pageSize = DefaultPageSize,
        List<ActionStatus> actionStatuses = null, List<Common.Enums.ActionType> actionTypes = null)
    {
        using var scope = _scopeFactory.CreateScope();
        var applicationDbContext = GetDbContext(scope);

        // The window is measured from the local clock; at 20:00 it starts at 08:00 the same day.
        var sessionStartDate = DateTime.Now.AddHours(-(SessionLengthInHours));
        // An empty status or type list matches no rows, while null disables that filter; a given
        // type list may include SignalR or BulkFilesMove.
        var result = await applicationDbContext.SessionEvents
            .Where(s => ((actionStatuses != null && actionStatuses.Contains(ActionStatus.Failed)) ? true : s.CreationDate >= sessionStartDate) &&
                (actionStatuses == null || actionStatuses.Contains(s.ActionStatus)) &&
                (actionTypes == null ? s.ActionType != Common.Enums.ActionType.SignalR && s.ActionType != Common.Enums.ActionType.BulkFilesMove ? true : false : actionTypes.Contains(s.ActionType)))
            .OrderByDescending(s => s.CreationDate)
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync();

        return result;
    }

    public async Task<int> GetCurrentSessionEventsPagesNumber(int pageSize = DefaultPageSize, 
        List<ActionStatus> actionStatuses = null, List<Common.Enums.ActionType> actionTypes = null)
    {
        using var scope = _scopeFactory.CreateScope();
        var applicationDbContext = GetDbContext(scope);

        var sessionStartDate = DateTime.Now.AddHours(-SessionLengthInHours);
        // As in the paged query, the 12-hour window is dropped when Failed is requested, so the
        // page count matches the pages the list query can return.
        var totalRecords = await applicationDbContext.SessionEvents
            .Where(s => ((actionStatuses != null && actionStatuses.Contains(ActionStatus.Failed)) ? true : s.CreationDate >= sessionStartDate) &&
                (actionStatuses == null || actionStatuses.Contains(s.ActionStatus)) &&
                (actionTypes == null ? s.ActionType != Common.Enums.ActionType.SignalR && s.ActionType != Common.Enums.ActionType.BulkFilesMove ? true : false : actionTypes.Contains(s.ActionType)))
            .CountAsync();

        // Example: 41 rows at page size 20 gives 2.05, rounded up to 3 pages; no rows gives 0.
        var result = (int)Math.Ceiling(totalRecords / (double)pageSize);

        return result;
    }

    /// <summary>
    /// Returns true when a new row was inserted and false when an existing unfinished row was
    /// updated instead.
    /// </summary>
    public async Task<bool> AddSessionEvent(SessionEvent sessionEvent, bool replaceIncompletedExistingEvent = false)
    {
        using var scope = _scopeFactory.CreateScope();
        var _applicationDbContext = GetDbContext(scope);
        var isNewSessionAdded = true;

        if (replaceIncompletedExistingEvent)
        {
            // fetchRecentlyCompleted is true here, so a row completed less than three seconds ago
            // is reused rather than a second row being inserted.
            var SessionEventFromDB = await GetSessionEventByPathAndType(_applicationDbContext, sessionEvent.FilePath, sessionEvent.ActionType, true);
            if (SessionEventFromDB != null)
            {
                SessionEventFromDB.ActionStatus = sessionEvent.ActionStatus;
                // Canceled and Conflicted are not given an end time here, unlike in
                // UpdateSessionEventStatus.
                switch (sessionEvent.ActionStatus)
                {
                    case ActionStatus.Pending:
                        SessionEventFromDB.StartTime = DateTime.MinValue;
                        SessionEventFromDB.EndTime = DateTime.MinValue;
                        break;
                    case ActionStatus.InProgress:
                        SessionEventFromDB.StartTime = DateTime.Now;
                        SessionEventFromDB.EndTime = DateTime.MinValue;
                        break;
                    case ActionStatus.Failed:
                    case ActionStatus.Complete:
                        SessionEventFromDB.EndTime = DateTime.Now;
                        break;
                    default:
                        break;
                }

                // The id of the updated row is copied back so the caller's object refers to the
                // stored row.
                sessionEvent.Id = SessionEventFromDB.Id;
                isNewSessionAdded = false;
            }

        }

        if (isNewSessionAdded)
        {
            // A caller-supplied id is kept; otherwise a GUID in "N" format (32 hex digits, no
            // hyphens) is used.
            if (sessionEvent.Id is null)
            {
                sessionEvent.Id = Guid.NewGuid().ToString("N");
            }

            _applicationDbContext.SessionEvents.Add(sessionEvent);
        }
        // One save covers both paths: the changes to the tracked row loaded above, or the added
        // entity.
        await _applicationDbContext.SaveChangesAsync();

        return isNewSessionAdded;
    }

    public async Task<SessionEvent> UpdateSessionEventStatus(string fullPath, Common.Enums.ActionType actionType, ActionStatus actionStatus)
    {
        using var scope = _scopeFactory.CreateScope();
        var _applicationDbContext = GetDbContext(scope);
        // Complete rows are never matched here, so a status change for a path whose event already
        // completed finds nothing, and null is returned without saving.
        var SessionEventFromDB = await GetSessionEventByPathAndType(_applicationDbContext, fullPath, actionType);
        if (SessionEventFromDB != null)
        {
            SessionEventFromDB.ActionStatus = actionStatus;

            switch (actionStatus)
            {
                case ActionStatus.Pending:
                    SessionEventFromDB.StartTime = DateTime.MinValue;
                    SessionEventFromDB.EndTime = DateTime.MinValue;
                    break;
                case ActionStatus.InProgress:
                    SessionEventFromDB.StartTime = DateTime.Now;
                    SessionEventFromDB.EndTime = DateTime.MinValue;
                    break;
                case ActionStatus.Failed:
                case ActionStatus.Complete:
                // Each terminal status stamps EndTime. StartTime keeps whatever InProgress set.
                case ActionStatus.Canceled:
                case ActionStatus.Conflicted:
                    SessionEventFromDB.EndTime = DateTime.Now;
                    break;
                default:
                    break;
            }

            await _applicationDbContext.SaveChangesAsync();
        }

        return SessionEventFromDB;
    }

    public async Task<bool> DeleteAllSessionEvents()
    {
        using var scope = _scopeFactory.CreateScope();
        var _applicationDbContext = GetDbContext(scope);
        // Runs one set-based DELETE in the database without loading entities or calling
        // SaveChanges; it ignores the 12-hour window, so every non-Failed row of any age is
        // removed.
        var result = await _applicationDbContext.SessionEvents
            .Where(ev => ev.ActionStatus != ActionStatus.Failed)
            .ExecuteDeleteAsync();
        // True only if at least one row was deleted.
        return result > 0;
    }

    private async Task<SessionEvent> GetSessionEventByPathAndType(IApplicationDbContext applicationDbContext, string fullPath, Common.Enums.ActionType actionType, bool fetchRecentlyCompleted = false)
    {
        var now = DateTime.Now;
        // now is captured once. At 10:00:05 the cutoff is 10:00:02, so a Complete row ending at
        // 10:00:03 matches and one ending at 10:00:02 does not.
        var result = await applicationDbContext.SessionEvents.Where(s => s.FilePath == fullPath && s.ActionType == actionType)
            .Where(s => s.ActionStatus != ActionStatus.Complete || (fetchRecentlyCompleted && s.ActionStatus == ActionStatus.Complete && s.EndTime > now.AddSeconds(-3)))
            .FirstOrDefaultAsync();
        return result;
    }

    public async Task<bool> CheckIfFailedByMessage(string message)
    {
        // Null or empty messages return false without querying the database.
        if (string.IsNullOrEmpty(message))
        {
            return false;
        }

        using var scope = _scopeFactory.CreateScope();
        // Only the existence of a Failed Create, Update or Download row with this exact message
        // matters; the ordering does not change the result.
        var result = await GetDbContext(scope).SessionEvents.OrderByDescending(s => s.CreationDate)
            .FirstOrDefaultAsync(s => s.Message == message && s.ActionStatus == ActionStatus.Failed && (s.ActionType == Common.Enums.ActionType.Create || s.ActionType == Common.Enums.ActionType.Update || s.ActionType == Common.Enums.ActionType.Download));

        return result != null;
    }

    public async Task<SessionEvent> GetSessionEvent(Common.Enums.ActionType actionType, ActionStatus actionStatus, string fullPath)
    {
        using var scope = _scopeFactory.CreateScope();
        var applicationDbContext = GetDbContext(scope);
        // All three values must match exactly, and there is no time window, so rows older than 12
        // hours are found too.
        var result = await applicationDbContext.SessionEvents.FirstOrDefaultAsync(s => s.ActionType == actionType && s.ActionStatus == actionStatus && s.FilePath == fullPath);
        return result;
    }

    public async Task DeleteSessionEvent(SessionEvent sessionEvent)
    {
        using var scope = _scopeFactory.CreateScope();
        var applicationDbContext = GetDbContext(scope);
        // Remove attaches the untracked entity to this fresh context in Deleted state, and the
        // save deletes it by key; if no row has that key, EF Core reports a concurrency failure.
        applicationDbContext.SessionEvents.Remove(sessionEvent);
        await applicationDbContext.SaveChangesAsync();
    }

    public async Task<List<SessionEvent>> GetCurrentSessionEventsByActionStatus(ActionStatus actionStatus, List<Common.Enums.ActionType> actionTypes = null)
    {
        using var scope = _scopeFactory.CreateScope();
        var applicationDbContext = GetDbContext(scope);
        // Uses the same 12-hour window as the list query, but Failed rows are not exempt from it
        // here; there is no paging, and the newest rows come first.
        var sessionStartDate = DateTime.Now.AddHours(-(SessionLengthInHours));
        var result = await applicationDbContext.SessionEvents
            .Where(s => s.CreationDate >= sessionStartDate && s.ActionStatus == actionStatus && (actionTypes == null || actionTypes.Contains(s.ActionType)))
            .OrderByDescending(s => s.CreationDate)
            .ToListAsync();

        return result;
    }

    /// <summary>
    /// Keeps at most one row per action type (the SignalR row, the download-count row) by updating
    /// the first one found. ActionStatus and CreationDate of an existing row are left unchanged.
    /// </summary>
    public async Task UpsetSignalRSessionEvent(SessionEvent sessionEvent)
    {
        using var scope = _scopeFactory.CreateScope();
        var _applicationDbContext = GetDbContext(scope);
        // The row is matched on ActionType alone, whatever its path or status.
        var SessionEventFromDB = await _applicationDbContext.SessionEvents.Where(x => x.ActionType == sessionEvent.ActionType).FirstOrDefaultAsync();

        if (SessionEventFromDB != null)
        {
            // Only timing, file and message fields are copied onto the existing row.
            SessionEventFromDB.StartTime = sessionEvent.StartTime;
            SessionEventFromDB.EndTime = sessionEvent.EndTime;
            SessionEventFromDB.FileName = sessionEvent.FileName;
            SessionEventFromDB.FilePath = sessionEvent.FilePath;
            SessionEventFromDB.Message = sessionEvent.Message;
            SessionEventFromDB.IsFolder = sessionEvent.IsFolder;
        }
        else
        {
            // The insert path assigns an id the same way as AddSessionEvent.
            if (sessionEvent.Id is null)
            {
                sessionEvent.Id = Guid.NewGuid().ToString("N");
            }

            _applicationDbContext.SessionEvents.Add(sessionEvent);
        }

        await _applicationDbContext.SaveChangesAsync();
    }
}
