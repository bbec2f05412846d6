/*
 * Enumerates kinds of client action, from file operations such as create or move to session events
 * like login and logout.
 */
namespace IxreVex.Client.Common.Enums;
public enum ActionType
{
    None,
    Create,
    Delete,
    Rename,
    Update,
    Download,
    Lock,
    Unlock,
    LinkCreate,
    Exit,
    Move,
    ClearLocalCache,
    SignalR,
    DownloadTotalCount,
    BulkFilesMove,
    Login,
    Logout,
    Share
}
