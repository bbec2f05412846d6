using MediatR;
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Core.Controls.Notifications;

/// <summary>
/// Signals that a user is blocked; the authentication state defaults to Blocked and the user name to
/// an empty string when the sender sets neither.
/// </summary>
public class BlockedNotification : INotification
{
    public string UserName { get; set; } = "";
    public AuthenticationState AuthenticationState { get; set; } = AuthenticationState.Blocked;
}
