/*
 * Handles the MediatR request that starts authorization. The handler asks the authentication
 * service to authorize and returns the resulting state. Any exception becomes
 * AuthenticationState.Failed, so callers always get a state back instead of an exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Infrastructure.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.Authorization
{
    public class InitiateAuthorizationCommand : IRequest<AuthenticationState> { }
    public class InitiateAuthorizationCommandHandler : IRequestHandler<InitiateAuthorizationCommand, AuthenticationState>
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly ILogger<InitiateAuthorizationCommandHandler> _logger;

        public InitiateAuthorizationCommandHandler(IAuthenticationService authenticationService, ILogger<InitiateAuthorizationCommandHandler> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _authenticationService = authenticationService;

        }

        public async Task<AuthenticationState> Handle(InitiateAuthorizationCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Initiate authorization command. Check authorization");
                var authStatus = await _authenticationService.Authorize(cancellationToken);
                _logger.LogInformation($"Initiate authorization command. Auth state: {authStatus}");
                // On success, the service's state is returned unchanged, whatever its value.
                return authStatus;
            }
            catch (TaskCanceledException)
            {
                // Cancellation is logged at information level rather than as an error, but it is
                // still reported as Failed. Cancellation exceptions that are not
                // TaskCanceledException fall to the general handler below and also yield Failed.
                _logger.LogInformation("Initiate authorization command. Authorization was canceled.");
                return AuthenticationState.Failed;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Initiate authorization command. An error occurred during authorization.");
                return AuthenticationState.Failed;
            }
        }
    }

}
