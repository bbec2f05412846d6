/*
 * Connects the hub client for one domain named by the command, and a validator requires that
 * domain to be non-empty. The handler fetches the user id and full profile, takes share ids (the
 * parent id for subshares) and group ids, and connects only when the profile has a cookie. This
 * matches one pass of the all-domains handler. Any exception is logged by its message and
 * swallowed, so the caller cannot tell a failed connection from a skipped or successful one.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.HubClient.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using FluentValidation;
using System.Linq;

namespace IxreVex.Client.Core.Controls.Commands.SignalR;

public class ConnectToHubComand : IRequest
{
    public string Domain { get; set; }
}

public class ConnectToHubComandValidator : AbstractValidator<ConnectToHubComand>
{
    public ConnectToHubComandValidator()
    {
        // NotEmpty rejects a domain that is null, empty or only whitespace.
        RuleFor(x => x.Domain).NotEmpty();
    }
}

public class ConnectToHubCommandHandler : IRequestHandler<ConnectToHubComand>
{
    private readonly IHubClient _signalRService;
    private readonly IAuthenticationService _authenticationService;
    private readonly ILogger<ConnectToHubCommandHandler> _logger;
    private readonly IClientGatewayService _clientGatewayService;

    public ConnectToHubCommandHandler(IHubClient signalRService, IAuthenticationService authenticationService, ILogger<ConnectToHubCommandHandler> logger, IClientGatewayService clientGatewayService)
    {
        _signalRService = signalRService;
        _authenticationService = authenticationService;
        _logger = logger;
        _clientGatewayService = clientGatewayService;
    }

    public async Task Handle(ConnectToHubComand request, CancellationToken cancellationToken)
    {
        try
        {
            var userId = await _authenticationService.GetUserId();
            var profile = await _clientGatewayService.GetFullProfileAsync(request.Domain);
            _logger.LogInformation($"Retrieved full profile for domain '{request.Domain}'.");
            // A subshare is keyed by its parent share id, matching the all-domains handler.
            var sharedIds = profile.ManagedShares.Select(s => s.ShareType == ShareType.SubShare ? s.ParentShareId : s.ShareId).ToList();
            var groupIds = profile.Groups.Select(g => g.GroupId).ToList();

            // With no cookie, no connection is attempted and only a warning is logged.
            if (!string.IsNullOrEmpty(profile.Cookie))
            {
                _logger.LogInformation($"Connecting to SignalR for domain '{request.Domain}'.");

                // The token and device id are read from the authentication service at call time,
                // so sign-in must already have filled them in.
                await _signalRService.Connect(_authenticationService.TokenInfo.AccessToken, _authenticationService.DeviceId, profile.Cookie, request.Domain, userId, sharedIds, groupIds);
            }
            else
            {
                _logger.LogWarning($"No cookie found for domain '{request.Domain}', skipping SignalR connection.");
            }

        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }
}
