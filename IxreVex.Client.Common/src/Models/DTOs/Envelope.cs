/*
 * Wraps a message of some MessageType with sender and receiver strings, send and resend times, a
 * resend interval and count, an origin, a channel id that starts null until set, and an untyped
 * Data payload.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs;

public class Envelope
{
    public MessageType MessageType { get; set; }
    public string? RnaReciver { get; set; }
    public string? RnaSender { get; set; }
    public DateTime SendTime { get; set; }
    public DateTime ReSendTime { get; set; }
    public int ReSendInterval { get; set; }
    public int ReSendCount { get; set; }
    public string? Message { get; set; }
    public Origin Origin { get; set; }
    public string ChannelId { get; set; } = null!;
    public object? Data { get; set; }
}
