/*
 * Defines the payload for session event changes: the session event DTO and whether it was created
 * or updated.
 */
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Common.Events;

public enum SessionEventChangeAction
{
    Create,
    Update
}

public class SessionEventsChangedEventMessage
{
    public SessionEventDto? SessionEventDto { get; set; }

    public SessionEventChangeAction ActionType { get; set; }
}
