using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Data.Entities;

/// <summary>
/// One row of the session log (transfers, errors, sign-in events). CreationDate is local time.
/// </summary>
public class SessionEvent
{
    public string Id { get; set; }
    public DateTime CreationDate { get; set; }
    public ActionType ActionType { get; set; }
    public ActionStatus ActionStatus { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string? FileName { get; set; }
    public string? FilePath { get; set; }
    public string? Message { get; set; }
    public long Size { get; set; }
    public bool IsFolder { get; set; }
}
