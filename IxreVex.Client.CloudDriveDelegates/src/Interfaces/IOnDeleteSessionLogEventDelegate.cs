/*
 * Declares an awaitable call that takes an ActionType, an ActionStatus and a full path, and
 * returns no result.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnDeleteSessionLogEventDelegate
{
    Task DeleteSessionLogEvent(ActionType actionType, ActionStatus actionStatus, string fullPath);
}
