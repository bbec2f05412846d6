/*
 * Enumerates device approval states, telling blocks by the owner apart from blocks by an admin.
 */
namespace IxreVex.Client.Common.Enums;
public enum DeviceStatus
{
    Unapproved,
    Approved,
    BlockedByOwner,
    BlockedByAdmin
}
