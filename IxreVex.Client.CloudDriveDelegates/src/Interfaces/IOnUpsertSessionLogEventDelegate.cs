/*
 * Declares an awaitable handler that takes an action type, a status and a full path. The custom
 * message defaults to empty and forceUpdate defaults to false.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnUpsertSessionLogEventDelegate
{
    Task UpsertSessionLogEventDelegate(ActionType actionType, ActionStatus actionStatus, string fullPath, string customMessage = "", bool forceUpdate = false);
}
