/*
 * Handles the MediatR logout request by calling the authentication service's Logout and returning
 * its success flag, with a log entry before and after.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.Authorization
{
    public class LogoutCommand : IRequest<bool>
    {
    }

    public class LogoutHandler : IRequestHandler<LogoutCommand, bool>
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly ILogger<LogoutHandler> _logger;


        public LogoutHandler(IAuthenticationService authenticationService, ILogger<LogoutHandler> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _authenticationService = authenticationService;
        }

        public async Task<bool> Handle(LogoutCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Logout command initiated. Logging out user.");
            // There is no try/catch here, so an exception from Logout reaches whoever sent the
            // command. The cancellation token is not passed on.
            var isLogout = await _authenticationService.Logout();
            _logger.LogInformation($"Logout command completed. Is logout: {isLogout}");
            return isLogout;
        }
    }
}
