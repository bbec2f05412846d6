/*
 * Enumerates the states an action can be in, starting from None.
 */
namespace IxreVex.Client.Common.Enums;
public enum ActionStatus
{
    None,
    Pending,
    InProgress,
    Complete,
    Failed,
    Deleted,
    Canceled,
    Recovered,
    Forbidden,
    Conflicted
}
