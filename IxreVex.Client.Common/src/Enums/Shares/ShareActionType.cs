/*
 * Enumerates share actions: update, add, remove, rename and sync, with Update as the default.
 */
namespace IxreVex.Client.Common.Enums.Shares;
public enum ShareActionType
{
    Update,
    Add,
    Remove,
    Rename,
    Sync,
}
