/*
 * MediatR handler that answers GetUserDomainsQuery from the authentication service. It logs before
 * and after the call, and on failure logs the message and rethrows.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Authorization;

public class GetUserDomainsQueryHandler : IRequestHandler<GetUserDomainsQuery, IEnumerable<ClaimDto>>
{
    private readonly IAuthenticationService _authenticationService;
    private readonly ILogger<GetUserDomainsQueryHandler> _logger;

    public GetUserDomainsQueryHandler(IAuthenticationService authenticationService, ILogger<GetUserDomainsQueryHandler> logger)
    {
        _authenticationService = authenticationService;
        _logger = logger;
    }

    public async Task<IEnumerable<ClaimDto>> Handle(GetUserDomainsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation($"GetUserDomainsQueryHandler: Handling user domains query.");
            // The service's declared result is nullable and is returned unchanged, so callers may
            // receive null despite the non-nullable interface type.
            List<ClaimDto>? result = await _authenticationService.GetUserDomains();
            _logger.LogInformation($"GetUserDomainsQueryHandler: User domains retrieved successfully.");
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError($"GetUserDomainsQueryHandler: Exception occurred while retrieving user domains. {ex.Message}");
            // A bare throw keeps the original exception and stack trace for the caller.
            throw;
        }
    }
}
