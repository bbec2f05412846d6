/*
 * Answers whether the current device is blocked. It reads the signed-in user ID and device ID from
 * the authentication service, takes the primary domain from the user's domains, and asks the
 * gateway for that user's devices. The query itself carries no data, so every input comes from the
 * injected services. If this device is not in the returned list, it counts as not blocked. A
 * missing user or device ID, or any other failure along the way, is logged and rethrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Devices;

public class GetIsDeviceBlockedQuery : IRequest<bool>
{
    
}

public class GetIsDeviceBlockedQueryHandler : IRequestHandler<GetIsDeviceBlockedQuery, bool>
{
    private readonly IClientGatewayService _clientGatewayService;
    private readonly IAuthenticationService _authenticationService;
    private readonly ILogger<GetIsDeviceBlockedQuery> _logger;

    public GetIsDeviceBlockedQueryHandler(IClientGatewayService clientGatewayService, 
        IAuthenticationService authenticationService,
        ILogger<GetIsDeviceBlockedQuery> logger)
    {
        _clientGatewayService = clientGatewayService;
        _authenticationService = authenticationService;
        _logger = logger;
    }

    public async Task<bool> Handle(GetIsDeviceBlockedQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var userId = await _authenticationService.GetUserId();
            if (string.IsNullOrEmpty(userId))
            {
                throw new InvalidOperationException("User ID cannot be null or empty.");
            }
            string deviceId = _authenticationService.GetDeviceId();
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new InvalidOperationException("Device ID cannot be null or empty.");
            }
            // If the domain list is null or none is marked primary, an empty domain string is sent
            // to the gateway.
            var claims = await _authenticationService.GetUserDomains();
            string domain = claims?.FirstOrDefault(p => p.IsPrimary)?.Domain ?? string.Empty;
            var devices = await _clientGatewayService.GetUserDevices(domain, userId);
            // The device is matched by exact, case-sensitive ID equality, and the first match
            // wins.
            var device = devices.FirstOrDefault(device => device.DeviceId == deviceId);
            if (device == null)
            {
                return false;
            }
            // Only the owner-blocked and admin-blocked statuses count, so any other status gives
            // false.
            return (device.Status == DeviceStatus.BlockedByOwner || device.Status == DeviceStatus.BlockedByAdmin);
        }
        catch (Exception ex)
        {
            _logger.LogError("Exception in GetUserQuery handler: " + ex.Message);
            throw ex;
        }
    }
}
