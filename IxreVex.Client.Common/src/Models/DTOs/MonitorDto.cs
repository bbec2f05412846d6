/*
 * Snapshot of counters and latest names: the failed-file total with the last failure's name and
 * time, the counts of files waiting for upload and for download with the current file of each, and
 * the latest SignalR change with its file name and user email.
 */
namespace IxreVex.Client.Common.Models.DTOs;
public class MonitorDto
{
    public int TotalFailedFilesCount { get; set; }
    public string? LastFailedFileName { get; set; }
    public DateTime LastFailedFileDateTime { get; set; }
    public int FilesWaitingForUploadCount { get; set; }
    public string? CurrentUploadingdFileName { get; set; }
    public int FilesWaitingForDownloadCount { get; set; }
    public string? CurrentDownlodingFileName { get; set; }
    public string? LatestIncomingChangeFromSignalR { get; set; }
    public string? LastIncomingChangeFromSignalRFileName { get; set; }
    public string? LastIncomingChangeFromSignalREmailUser { get; set; }
}
