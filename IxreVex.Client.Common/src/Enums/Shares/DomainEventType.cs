/*
 * Enumerates domain events for groups, shares, users and devices, such as ACL updates, removals,
 * deletions and user deactivation.
 */
namespace IxreVex.Client.Common.Enums.Shares;
public enum DomainEventType
{
    GroupUpdated,
    ShareDeleted,
    UserUpdated,
    UserUpdateAcls,
    UserRemovedFromShare,
    UserRemovedFromGroup,
    UserDeleted,
    UserAddToGroup,
    ShareUpdated,
    GroupUpdatedAcls,
    GroupRemovedFromShare,
    GroupDeleted,
    DevicesChanged,
    UserDeactivated,
}
