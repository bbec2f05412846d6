/*
 * Connects the hub client for every domain the authenticated user belongs to. For each domain the
 * handler fetches the user id and the full profile, then collects share ids and group ids, where a
 * subshare contributes its parent id. It connects only when the profile carries a cookie. Each
 * domain runs in its own try block, so one failing domain is logged and the loop moves on to the
 * next. Fetching the domain list sits outside that block, so a failure there reaches the caller.
 */
using System.Linq;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using MediatR;
using IxreVex.Client.HubClient.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.SignalR;

public class ConnectToAllHubHandler : IRequestHandler<ConnectToAllHubCommand>
{
    private readonly IAuthenticationService _authenticationService;
    private readonly IClientGatewayService _clientGatewayService;
    private readonly IHubClient _signalRService;
    private readonly ILogger<ConnectToAllHubHandler> _logger;

    public ConnectToAllHubHandler(IAuthenticationService authenticationService,
                                          IClientGatewayService clientGatewayService,
                                          IHubClient signalRService,
                                          ILogger<ConnectToAllHubHandler> logger)
    {
        _authenticationService = authenticationService;
        _clientGatewayService = clientGatewayService;
        _signalRService = signalRService;
        _logger = logger;
    }

    public async Task Handle(ConnectToAllHubCommand notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation("ConnectToAllHubHandler: Starting to handle auth success notification.");

        var domains = await _authenticationService.GetUserDomains();
        // Example: with domains a and b, a throwing profile call for a is logged, and b is still
        // connected.
        foreach (var domain in domains)
        {
            try
            {
                var userId = await _authenticationService.GetUserId();
                var profile = await _clientGatewayService.GetFullProfileAsync(domain.Domain);
                _logger.LogInformation($"ConnectToAllHubHandler: Retrieved full profile for domain '{domain.Domain}'.");
                // Subshares subscribe under their parent share id, while all other share types
                // use their own id.
                var sharedIds = profile.ManagedShares.Select(s => s.ShareType == Common.Enums.Shares.ShareType.SubShare ? s.ParentShareId : s.ShareId).ToList();
                var groupIds = profile.Groups.Select(g => g.GroupId).ToList();

                // A profile without a cookie is skipped with a warning instead of being connected.
                if (!string.IsNullOrEmpty(profile.Cookie))
                {
                    _logger.LogInformation($"ConnectToAllHubHandler: Connecting to SignalR for domain '{domain.Domain}'.");

                    // The access token and device id come from the authentication service's
                    // current state, not from the profile.
                    await _signalRService.Connect(_authenticationService.TokenInfo.AccessToken, _authenticationService.DeviceId, profile.Cookie, domain.Domain, userId, sharedIds, groupIds);
                }
                else
                {
                    _logger.LogWarning($"ConnectToAllHubHandler: No cookie found for domain '{domain.Domain}', skipping SignalR connection.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }


        _logger.LogInformation("ConnectToAllHubHandler: Finished handling auth success notification.");
    }
}
