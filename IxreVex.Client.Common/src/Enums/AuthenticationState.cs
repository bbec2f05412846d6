/*
 * Enumerates authentication outcomes, including an offline authenticated state and a blocked
 * state.
 */
namespace IxreVex.Client.Common.Enums;
public enum AuthenticationState
{
    Authenticated,
    AuthenticatedOffline,
    Failed,
    Undetermined,
    Blocked
}
