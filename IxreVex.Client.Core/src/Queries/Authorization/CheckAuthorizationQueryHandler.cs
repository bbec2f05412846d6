/*
 * MediatR handler that answers CheckAuthorizationQuery by awaiting the authentication service's
 * current state and logging the value it got.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Authorization;

public class CheckAuthorizationQueryHandler : IRequestHandler<CheckAuthorizationQuery, AuthenticationState>
{
    private readonly IAuthenticationService _authenticationService;
    private readonly ILogger<CheckAuthorizationQueryHandler> _logger;

    public CheckAuthorizationQueryHandler(
        IAuthenticationService authenticationService,
        ILogger<CheckAuthorizationQueryHandler> logger)
    {
        _authenticationService = authenticationService;
        _logger = logger;
    }

    public async Task<AuthenticationState> Handle(CheckAuthorizationQuery request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation($"CheckAuthorizationQueryHandler: Handling authorization query.");
            var state = await _authenticationService.GetAuthState();
            _logger.LogInformation($"CheckAuthorizationQueryHandler: Authorization state retrieved successfully {state}");

            return state;
        }
        catch (Exception ex)
        {
            // Only the exception message is logged. The bare throw then rethrows the same
            // exception with its stack trace, so the caller still decides how to handle the
            // failure.
            _logger.LogError($"CheckAuthorizationQueryHandler: Exception occurred while retrieving authorization state. {ex.Message}");
            throw;
        }

    }
}
