/*
 * Contract for the client's sign-in lifecycle: authorizing, refreshing with a refresh token,
 * logging out, and exposing the current tokens, device ID, user ID and domain claims. Authorize
 * accepts a cancellation token; RefreshAuthorization takes the refresh token explicitly.
 */
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Infrastructure.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Interfaces;

public interface IAuthenticationService
{
    public TokenInfo TokenInfo { get; }
    string DeviceId { get; }
    Task<AuthenticationState> GetAuthState();
    Task<AuthenticationState> Authorize(CancellationToken cancellationToken);
    Task<AuthenticationState> RefreshAuthorization(string refreshToken);
    Task<bool> Logout();
    Task<List<ClaimDto>> GetUserDomains();
    Task<string> GetUserId();
    public string GetDeviceId();
}
