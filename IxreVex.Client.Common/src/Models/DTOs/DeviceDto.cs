/*
 * Pairs a device identifier string with a DeviceStatus value.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs;

public class DeviceDto
{
    public string DeviceId { get; set; } = null!;
    public DeviceStatus Status { get; set; }
}
