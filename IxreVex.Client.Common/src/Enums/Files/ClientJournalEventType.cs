/*
 * Enumerates client journal event kinds, from create, delete, rename and update to locking, copy,
 * move, recovery and user login.
 */
namespace IxreVex.Client.Common.Enums.Files;

public enum ClientJournalEventType
{
    Create,
    Delete,
    Rename,
    Update,
    FileAttributes,
    CatchUp,
    Duplicate,
    ConflictNewVersion,
    FileNotPressent,
    IgnoreDelete,
    RenameConflict,
    Recover,
    Undelete,
    LockFile,
    UnlockFile,
    Copy,
    Move,
    DeletePermanently,
    UserLogin
}
