/*
 * Base for client journal DTOs, holding a transmit id that defaults to a 32-character hyphenless
 * GUID, a timeout, the event kind and the device id.
 */
using IxreVex.Client.Common.Enums.Files;
using System.ComponentModel.DataAnnotations;

namespace IxreVex.Client.Common.Models.DTOs.Files;

public abstract class BaseClientJournalDto
{
    [Required]
    public string TransmitId { get; set; } = Guid.NewGuid().ToString("N");

    public DateTime TransmitTimeout { get; set; }

    [Required]
    public ClientJournalEventType? ClientJournalEventType { get; set; }

    [Required]
    public string DeviceId { get; set; } = null!;
}
