/*
 * Holds lock state as a flag, a numeric lock time and a locker identifier.
 */
namespace IxreVex.Client.Common.Models.DTOs;
public class FileLockDto
{
    public bool IsLocked { get; set; }
    public long LockTime { get; set; }
    public string? LockedBy { get; set; }
}
