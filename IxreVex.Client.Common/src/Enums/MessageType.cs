/*
 * Enumerates message kinds, from journal and response messages to share, group and domain events.
 */
namespace IxreVex.Client.Common.Enums;
public enum MessageType
{
    Journal,
    Responce,
    Online,
    BroadCast,
    ArchiveFile,
    CacheFile,
    ArchiveFileResponce,
    CatchUp,
    ShareAdded,
    ShareRemoved,
    GroupAdded,
    GroupRemoved,
    DomainEvent,
}
