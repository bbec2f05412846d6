/*
 * MediatR handler that loads the full client profile for a domain through the gateway service. It
 * first awaits the authentication service's user-id lookup, then fetches the profile. Progress and
 * failures are logged with the domain, and exceptions are rethrown unchanged.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Client;

public class GetFullProfileQueryHandler : IRequestHandler<GetFullProfileQuery, ClientLoginDto>
{
    private readonly IClientGatewayService _clientGatewayService;
    private readonly IAuthenticationService _authenticationService;
    private readonly ILogger<GetFullProfileQueryHandler> _logger;


    public GetFullProfileQueryHandler(
        IClientGatewayService clientGatewayService,
        IAuthenticationService authenticationService, 
        ILogger<GetFullProfileQueryHandler> logger)
    {
        _clientGatewayService = clientGatewayService;
        _authenticationService = authenticationService;
        _logger = logger;
    }

    public async Task<ClientLoginDto> Handle(GetFullProfileQuery request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation($"GetFullProfileQueryHandler: Retrieving full profile for domain {request.Domain}.");

            // The returned id is discarded, but the call is awaited before the fetch, so an
            // exception here aborts the request before the gateway is called.
            await _authenticationService.GetUserId();

            // The null-forgiving operator only silences the compiler; a null Domain is still
            // passed to the gateway.
            ClientLoginDto result = await _clientGatewayService.GetFullProfileAsync(request.Domain!);
            _logger.LogInformation($"GetFullProfileQueryHandler: Full profile retrieved successfully for domain {request.Domain}.");
            return result;
        }
        catch (Exception ex)
        {
            // The log records only the exception message; the following throw keeps the original
            // stack trace.
            _logger.LogError($"GetFullProfileQueryHandler: Exception occurred while retrieving full profile for domain {request.Domain}. {ex.Message}");
            throw;
        }
    }
}
