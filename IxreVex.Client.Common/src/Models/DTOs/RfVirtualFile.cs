/*
 * Holds the metadata of one virtual file or folder, with its lock state kept in a separate
 * FileLock object. The copying constructor fills it from a GetRfVirtualFile, reading .Value from
 * several members and building a new FileLock rather than sharing the source's lock. Fields it
 * doesn't set, such as UploadUrl, UpdateTick or IsOffline, keep their defaults.
 */
using System.IO;
using System.Text;

namespace IxreVex.Client.Common.Models.DTOs;

public class RfVirtualFile
{
    public RfVirtualFile()
    {
    }

    public RfVirtualFile(GetRfVirtualFile data)
    {
        CreationTime = data.CreationTime.Value;
        LastAccessTime = data.LastAccessTime.Value;
        LastWriteTime = data.LastWriteTime.Value;
        Attributes = data.Attributes.Value;
        // DeviceId isn't copied and stays null, and the LockTime set by the FileLock constructor
        // is replaced by the source value.
        FileLock = new FileLock
        {
            IsLocked = data.FileLock.IsLocked,
            LockTime = data.FileLock.LockTime,
            LockedBy = data.FileLock.LockedBy
        };
        SubShareIds = data.SubShareIds;
        Deleted = data.Deleted;
        IsFile = data.IsFile;
        ShareTick = data.ShareTick;
        Tick = data.Tick.Value;
        EndOfFile = data.EndOfFile.Value;
        FilehHash = data.FilehHash;
        ParrentId = data.ParrentId;
        // Form C composes characters, so a name sent as 'e' plus a combining accent compares equal
        // to the single precomposed letter; a null PublicName throws here.
        PublicName = data.PublicName.Normalize(NormalizationForm.FormC);
        ShareId = data.ShareId;
        User = data.User;
        InternalName = data.InternalName;
        UploadName = data.UploadName;
        FolderColor = data.FolderColor;
        Path = data.Path;
    }

    public string ShareId;
    public List<string> SubShareIds;
    public string UploadUrl;
    public string UploadName;
    public string PublicName { get; set; }
    public string InternalName;
    public string ArchivedFullName;
    public int Tick;
    public int ShareTick;
    public int UpdateTick;
    public int CreateTick;
    public string ParrentId;
    public int NoOfChildren;
    public long EndOfFile;
    public long AllocationSize;
    public DateTime CreationTime;
    public DateTime LastAccessTime;
    public DateTime LastWriteTime;
    public FileAttributes Attributes;
    public bool Local;
    public string User;
    public long DeleteTimestamp { get; set; }
    public bool Deleted;
    public bool IsFile;
    public bool IsOffline;
    public bool HasHistory;
    public long RetensionTimestamp { get; set; }
    public bool InRetension { get; set; }
    public FileLock FileLock { get; set; }
    public string FilehHash;
    public string VirtualFileEventId;
    public string FolderColor;
    public string Path;
}

public class FileLock
{
    public FileLock()
    {
        // Default lock time is the current UTC time in 100-nanosecond ticks since year 1; object
        // initializers run after this and can overwrite it.
        LockTime = DateTime.UtcNow.Ticks;
    }

    public bool IsLocked { get; set; }
    public long LockTime { get; set; }
    public string LockedBy { get; set; }
    public string DeviceId { get; set; }
}
