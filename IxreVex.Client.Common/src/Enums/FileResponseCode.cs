/*
 * Enumerates result codes for file operations; DeniedAccess, not Success, is the zero value, so an
 * unset code reads as DeniedAccess.
 */
namespace IxreVex.Client.Common.Enums;
public enum FileResponseCode
{
    DeniedAccess,
    Success,
    Conflict,
    Duplicate,
    NoRequest,
    NotYetImplemented,
    InsufficientData,
    AlreadyExist,
    FailedTalkingToServer,
    IgnoreDelete,
    EntityNotFound,
    StorageLimitExceeded,
    IllegalCharacters,
    ParentNotFound,
    JournalAlreadyExists,
    FileIsLocked,
    BadRange,
    MissingCreateEvent,
    LargeFile,
    EndsWithDot
}
