/*
 * Extends RfVirtualFileDto with upload name, user, file flag, lock, folder color and path, and
 * builds itself from an RfVirtualFile through an explicit cast. The cast copies each listed member
 * across, normalizes PublicName to Unicode form C, and always sets FileLock, either copying the
 * source lock or using an empty FileLockDto when the source has none.
 */
using IxreVex.Client.Common.Enums;
using System.IO;
using System.Text;

namespace IxreVex.Client.Common.Models.DTOs;

public class GetRfVirtualFile : RfVirtualFileDto
{
    public string? UploadName { get; set; }
    public string? User { get; set; }
    public bool IsFile { get; set; }
    public FileLockDto? FileLock { get; set; }
    public string FolderColor = null!;
    public string Path = null!;

    /// <summary>
    /// Throws NullReferenceException when file or file.PublicName is null, because Normalize is
    /// called on PublicName directly.
    /// </summary>
    public static explicit operator GetRfVirtualFile(RfVirtualFile file)
    {
        // Normalization example: "e" followed by a combining acute accent (U+0065 U+0301) becomes
        // the single character é (U+00E9), so equal names compare equal.
        var getDto = new GetRfVirtualFile
        {
            InternalName = file.InternalName,
            UploadName = file.UploadName,
            User = file.User,
            ShareId = file.ShareId,
            PublicName = file.PublicName.Normalize(NormalizationForm.FormC),
            Tick = file.Tick,
            ShareTick = file.ShareTick,
            ParrentId = file.ParrentId,
            EndOfFile = file.EndOfFile,
            CreationTime = file.CreationTime,
            LastWriteTime = file.LastWriteTime,
            LastAccessTime = file.LastAccessTime,
            Deleted = file.Deleted,
            FilehHash = file.FilehHash,
            Attributes = file.Attributes,
            IsFile = file.IsFile,
            SubShareIds = file.SubShareIds,
            FileLock = file.FileLock == null
                        ? new FileLockDto()
                        : new FileLockDto
                        {
                            IsLocked = file.FileLock.IsLocked,
                            LockTime = file.FileLock.LockTime,
                            LockedBy = file.FileLock.LockedBy
                        },
            FolderColor = file.FolderColor,
            Path = file.Path
        };
        return getDto;
    }
}
