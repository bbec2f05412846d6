/*
 * Enumerates the progress states of a large file copy, New through Failed.
 */
namespace IxreVex.Client.Common.Enums;
public enum CopyLargeFileStatus
{
    New,
    InProgress,
    Completed,
    Failed
}
