namespace IxreVex.Client.Data.Entities;

/// <summary>
/// A file or folder of a share. ParentId holds a folder id, a share id or a temporary id, so it has no foreign key.
/// </summary>
public class VirtualFile
{
    public string Id { get; set; }
    public string? ShareId { get; set; }
    public Share? Share { get; set; }
    public string? ParentId { get; set; }
    public string? PublicName { get; set; }
    public bool IsFile { get; set; }
    public long EndOfFile { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime LastAccessTime { get; set; }
    public DateTime LastWriteTime { get; set; }
    public FileAttributes Attributes { get; set; }
    public bool IsLocked { get; set; }
    public string? LockedBy { get; set; }
    public string? VersionId { get; set; }
    public string? LocalVirtualFileId { get; set; }
    public bool SyncStarted { get; set; }
    public bool IsNeedScan { get; set; }
}
