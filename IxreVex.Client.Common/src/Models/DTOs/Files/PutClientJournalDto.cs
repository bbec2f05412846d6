/*
 * Journal DTO whose virtual file is required, as built by PrepareDataForUpload.
 */
using System.ComponentModel.DataAnnotations;
using IxreVex.Client.Common.Enums.Files;

namespace IxreVex.Client.Common.Models.DTOs.Files;

public class PutClientJournalDto : BaseClientJournalDto
{
    [Required]
    public VirtualFileDto RfVirtualFile { get; set; } = null!;
}
