/*
 * Enumerates notification severities: Normal, which is the default, and Critical.
 */
namespace IxreVex.Client.Common.Enums;
public enum NotificationSeverity
{
    Normal,
    Critical,
}
