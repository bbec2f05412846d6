using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Infrastructure.Interfaces;
using MediatR;

namespace IxreVex.Client.Core.Controls.Queries.Users
{
    /// <summary>
    /// Represents a Mediatr Query to get user
    /// <summary>
    public class GetUserQuery : IRequest<UserDto>
    {
        /// <summary>
        /// constructore of GetUserQuery
        /// </summary>
        public GetUserQuery() : base()
        {
        }
    }

    /// <summary>
    /// Handler for GetUserQuery. When a user authenticate.
    /// fetch the user from ClientGateway and returns it.
    /// <summary>
    public class GetUserQueryHandler : IRequestHandler<GetUserQuery, UserDto>
    {
        private readonly IClientGatewayService _clientGatewayService;
        private readonly IAuthenticationService _authenticationService;
              
        private readonly ILogger<GetUserQueryHandler> _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clientGatewayService">IClientGatewayService</param>
        /// <param name="authenticationService">IAuthenticationService</param>
        /// <param name="logger">ILogger</param>
        public GetUserQueryHandler(IClientGatewayService clientGatewayService, IAuthenticationService authenticationService, ILogger<GetUserQueryHandler> logger)
        {
            _clientGatewayService = clientGatewayService;
            _authenticationService = authenticationService;
            _logger = logger;
        }

        /// <summary>
        /// Handle Method that will be executed when a GetUserQuery is dispatched.
        /// </summary>
        /// <param name="request">A GetUserQuery request. </param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns> Returns  UserDto</returns>
        public async Task<UserDto> Handle(GetUserQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // The user id comes from the authentication service, not from the request; an
                // empty id fails the query.
                var userId = await _authenticationService.GetUserId();
                if (string.IsNullOrEmpty(userId))
                {
                    _logger.LogError("GetUserQueryHandler: User ID cannot be null or empty..User doesn't exist in AuthenticationService");
                    throw new InvalidOperationException("User ID cannot be null or empty.");
                }

                var domains = await _authenticationService.GetUserDomains();
                // Uses the primary domain; with no domains or no primary one, an empty string is
                // passed to the gateway.
                var domain = domains?.FirstOrDefault(p => p.IsPrimary)?.Domain ?? string.Empty;

                var userDto = await _clientGatewayService.GetUserAsync(userId, domain);
                if (userDto == null)
                {
                    _logger.LogError("GetUserQueryHandler: Failed to retrieve user profile.");
                    throw new InvalidOperationException("Failed to retrieve user profile.");
                }
                // All domains from authentication are attached to the profile, overwriting any
                // domains the gateway returned.
                userDto.Domains = domains;

                return userDto;
            }
            catch (System.Exception ex){
                _logger.LogError("Exception in GetUserQuery handler: " + ex.Message);
                // Rethrown with "throw ex", so the caught exception goes on to the caller after
                // logging.
                throw ex;
            }
        }
    }
}
