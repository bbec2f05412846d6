/*
 * Extends the base journal DTO with origin, share, tick counters, a transmit count and an optional
 * virtual file.
 */
using IxreVex.Client.Common.Enums.Files;

namespace IxreVex.Client.Common.Models.DTOs.Files;

public class ClientJournalEventDto : BaseClientJournalDto
{
    public string? UserOrigin { get; set; }

    public string? VShare { get; set; }

    public int ShareTick { get; set; }

    public int TransmitCounter { get; set; }

    public VirtualFileDto? RfVirtualFile { get; set; }

    public int CreateTick { get; set; }
}
