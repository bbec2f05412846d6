using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;

namespace IxreVex.Client.Data.Entities;

/// <summary>
/// A share (the top folders of the drive). LocalName, LastAppliedTick, SyncStarted, IsNeedScan and
/// InitialSyncCompleted are local state; ParentShareWithNoAccessId and SharedVirtualFileId are plain ids.
/// </summary>
public class Share
{
    public string Id { get; set; }
    public string? Name { get; set; }
    public string? LocalName { get; set; }
    public string? Domain { get; set; }
    public string? CompanyId { get; set; }
    public Company? Company { get; set; }
    public string? ParentShareId { get; set; }
    public Share? ParentShare { get; set; }
    public string? ParentShareWithNoAccessId { get; set; }
    public string? SharedVirtualFileId { get; set; }
    public ShareType ShareType { get; set; }
    public ShareAssociationType ShareAssociationType { get; set; }
    public string? AclToken { get; set; }
    public ACLType? AclType { get; set; }
    public long CreateTime { get; set; }
    public long UpdateTime { get; set; }
    public long DeleteTime { get; set; }
    public long DiskUsage { get; set; }
    public FileAttributes FileAttributes { get; set; }
    public long Tick { get; set; }
    public long LastAppliedTick { get; set; }
    public bool SyncStarted { get; set; }
    public bool IsNeedScan { get; set; }
    public bool InitialSyncCompleted { get; set; }
}
