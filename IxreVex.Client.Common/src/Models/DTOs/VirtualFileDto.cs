/*
 * Carries a virtual file's names, owner, lock, current path and a NewPath, share ids and ticks,
 * parent id, size, timestamps and attributes, deletion mark, hash, large-copy status and a local
 * id. Unlike RfVirtualFileDto, it has no validation attributes and no conversion, and every
 * value-type member except IsFile, ShareTick and Deleted is nullable.
 */
using System.IO;
using static System.Net.Mime.MediaTypeNames;
using System.Collections.Generic;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs;

public class VirtualFileDto
{
    // caller
    public string? InternalName { get; set; }
    public string? UploadName { get; set; }
    public string? PublicName { get; set; }
    public string? User { get; set; }
    public bool IsFile { get; set; }
    public FileLockDto? FileLock { get; set; }

    // fqpn Fully Qualified Path Name
    public string? Path { get; set; }
    public string? NewPath { get; set; }
    public string? ShareId { get; set; }
    public int ShareTick { get; set; }
    public int? Tick { get; set; }
    /// <summary>
    /// Starts null despite its non-nullable type, so readers must check it before use.
    /// </summary>
    public List<string> SubShareIds { get; set; } = null!;
    public string? ParrentId { get; set; }

    public long? EndOfFile { get; set; }

    // Windows time stamps
    public DateTime? CreationTime { get; set; }
    public DateTime? LastAccessTime { get; set; }
    public DateTime? LastWriteTime { get; set; }

    // See Windows Attribute enum
    public FileAttributes? Attributes { get; set; }

    // object is marked for deletion
    public bool Deleted { get; set; }

    public string? FilehHash { get; set; }

    public CopyLargeFileStatus? CopyLargeFileStatus { get; set; }

    // local virtual file
    public string? LocalVirtualFileId { get; set; }
}
