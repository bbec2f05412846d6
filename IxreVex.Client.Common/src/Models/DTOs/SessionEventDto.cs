/*
 * Records one session action on a file or folder: id, display color defaulting to the string
 * "Orange", names, messages, size, start and end times, an optional time range, action type and
 * status. SessionLogTimeRange is a plain start and end pair.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs;

public class SessionEventDto
{
    public string Id { get; set; } = null!;

    public string HexColor { get; set; } = "Orange";

    public string? FileName { get; set; }

    public string FilePath { get; set; } = null!;

    public string? Message { get; set; }

    public string? ErrorMessage { get; set; }

    public long Size { get; set; }

    public bool IsFolder { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public SessionLogTimeRange? DateTimeRange { get; set; }

    public ActionType ActionType { get; set; }

    public ActionStatus ActionStatus { get; set; }
}

public class SessionLogTimeRange
{ 
    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }
}
