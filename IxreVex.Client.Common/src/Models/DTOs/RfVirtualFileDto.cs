/*
 * Describes a virtual file with validation markers and converts it to RfVirtualFile through an
 * explicit cast. The cast fills defaults for nullable members: Tick and EndOfFile become 0, the
 * three timestamps DateTime.MinValue and Attributes FileAttributes.Normal, while PublicName is
 * normalized to Unicode form C.
 */
using IxreVex.Client.Common.Enums;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;

namespace IxreVex.Client.Common.Models.DTOs;

public class RfVirtualFileDto
{

    public string? InternalName { get; set; }

    /// <summary>
    /// Required rejects empty strings by default, so this string.Empty default fails validation
    /// until a value is set; ParrentId behaves the same way.
    /// </summary>
    [Required]
    public string ShareId { get; set; } = string.Empty;

    public int? Tick { get; set; }

    public List<string> SubShareIds { get; set; } = null!;

    public int ShareTick { get; set; }

    [Required]
    public string ParrentId { get; set; } = string.Empty;

    /// <summary>
    /// On nullable members such as this one, Required makes validation reject null.
    /// </summary>
    [Required]
    public long? EndOfFile { get; set; }

    [Required]
    public string? PublicName { get; set; }

    [Required]
    public DateTime? CreationTime { get; set; }

    [Required]
    public DateTime? LastAccessTime { get; set; }

    [Required]
    public DateTime? LastWriteTime { get; set; }

    [Required]
    public FileAttributes? Attributes { get; set; }

    public bool Deleted { get; set; }

    public string? FilehHash { get; set; }

    public CopyLargeFileStatus? CopyLargeFileStatus { get; set; }

    /// <summary>
    /// Throws NullReferenceException when dto or dto.PublicName is null. Example: a dto with Tick
    /// null, EndOfFile null and Attributes null yields Tick 0, EndOfFile 0 and Attributes Normal.
    /// </summary>
    public static explicit operator RfVirtualFile(RfVirtualFileDto dto)
    {
        var rfVirtualFile = new RfVirtualFile
        {
            InternalName = dto.InternalName,
            ShareId = dto.ShareId,
            PublicName = dto.PublicName.Normalize(NormalizationForm.FormC),
            Tick = dto.Tick ?? 0,
            ShareTick = dto.ShareTick,
            ParrentId = dto.ParrentId,
            EndOfFile = dto.EndOfFile ?? 0,
            CreationTime = dto.CreationTime ?? DateTime.MinValue,
            LastWriteTime = dto.LastWriteTime ?? DateTime.MinValue,
            LastAccessTime = dto.LastAccessTime ?? DateTime.MinValue,
            Deleted = dto.Deleted,
            FilehHash = dto.FilehHash,
            Attributes = dto.Attributes ?? FileAttributes.Normal,
            SubShareIds = dto.SubShareIds
        };

        return rfVirtualFile;

    }
}
