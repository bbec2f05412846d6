/*
 * Fetches the companies a user belongs to from the client gateway, either for one domain or for
 * each domain in a list. A non-empty Domain takes precedence, and Domains is then ignored; if
 * neither is given, an empty list comes back. A failed fetch for a domain does not end the query.
 * Instead it sends a ShowNotificationCommand through the mediator, logs the error and carries on,
 * so the result holds whatever companies the other domains returned.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Infrastructure.Interfaces;
using MediatR;

namespace IxreVex.Client.Core.Controls.Queries.Users
{
    /// <summary>
        /// Query class to retrieve companies associated with a user.
        /// </summary>
        public class GetUserCompaniesQuery : IRequest<IEnumerable<CompanyDto>>
        {
            /// <summary>
            /// User Id.
            /// </summary>
            public string UserId { get; set; }

            /// <summary>
            /// Domain name.
            /// </summary>
            public string Domain { get; set; }
            /// <summary>
            /// Read only when Domain is null or empty; each entry's Domain is queried in list
            /// order, and entries with an empty Domain are skipped.
            /// </summary>
            public List<ClaimDto> Domains { get; set; }
        }

        /// <summary>
        /// Query handler to retrieve companies associated with a user from Client Gateway.
        /// </summary>
        public class GetUserCompaniesQueryHandler : IRequestHandler<GetUserCompaniesQuery, IEnumerable<CompanyDto>>
        {
            private readonly IClientGatewayService _clientGatewayService;
            private readonly IAuthenticationService _authenticationService;

            private readonly ILogger<GetUserCompaniesQueryHandler> _logger;
            /// <summary>
            /// Sends the error notification when a gateway call fails.
            /// </summary>
            private readonly IMediator _mediator;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="clientGatewayService">Client gateway service.</param>
            /// <param name="logger">Logger.</param>
            public GetUserCompaniesQueryHandler(IClientGatewayService clientGatewayService, IAuthenticationService authenticationService, ILogger<GetUserCompaniesQueryHandler> logger, IMediator mediator)
            {
                _clientGatewayService = clientGatewayService;
                _authenticationService = authenticationService;

                _logger = logger;
                _mediator = mediator;
            }

            /// <summary>
            /// Handle method that is executed when a request is dispatched.
            /// </summary>
            /// <param name="request">MediatR request</param>
            /// <param name="cancellationToken">CancellationToken</param>
            /// <returns>Returns enumerable list of companies</returns>
            public async Task<IEnumerable<CompanyDto>> Handle(GetUserCompaniesQuery request, CancellationToken cancellationToken)
            {
                // Starts empty so that every path, including one where every fetch fails, returns
                // this list rather than null.
                List<CompanyDto> companies = new List<CompanyDto>();
                
                if (!string.IsNullOrEmpty(request.Domain))
                {
                    try
                    {
                        _logger.LogInformation($"GetUserCompaniesQuery: Fetching companies for user '{request.UserId}' in domain '{request.Domain}'");
                        // On the single-domain path the gateway result replaces the list outright;
                        // if the call throws, companies stays the empty list.
                        companies = await _clientGatewayService.GetUserCompaniesAsync(request.UserId, request.Domain);
                        _logger.LogInformation($"GetUserCompaniesQuery: Successfully fetched companies for user '{request.UserId}' in domain '{request.Domain}'");
                    }
                    catch (System.Exception ex)
                    {
                        // The notification is sent before the log line, so if sending itself
                        // throws, that exception leaves Handle and this error is not logged. The
                        // cancellation token reaches only this send, not the gateway calls.
                        await _mediator.Send(new ShowNotificationCommand{Notification = new Error("Error", request.Domain, "l_syncronizing")}, cancellationToken);

                        _logger.LogError($"GetUserCompaniesQueryHandler: Exception occurred while fetching companies for user '{request.UserId}' in domain '{request.Domain}'. {ex.Message}");
                    }
                }
                else if (request.Domains != null && request.Domains.Count > 0)
                {
                    // Example: for Domains a, an empty entry and b, where a fails and b returns
                    // two companies, the result is those two companies. That run sends one
                    // notification for a and makes no gateway call for the empty entry.
                    foreach(var domain in request.Domains)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(domain.Domain))
                            {
                                _logger.LogInformation($"GetUserCompaniesQuery: Fetching companies for user '{request.UserId}' in domain '{domain.Domain}'");
                                var cmps = await _clientGatewayService.GetUserCompaniesAsync(request.UserId, domain.Domain);
                                // Results accumulate across domains, and nothing removes
                                // duplicates, so a company returned for two domains appears twice.
                                companies.AddRange(cmps);
                                _logger.LogInformation($"GetUserCompaniesQuery: Successfully fetched companies for user '{request.UserId}' in domain '{domain.Domain}'");
                            }
                        }
                        catch (System.Exception ex)
                        {
                            await _mediator.Send(new ShowNotificationCommand{Notification = new Error("Error", domain.Domain, "l_syncronizing")}, cancellationToken);

                            _logger.LogError($"GetUserCompaniesQueryHandler: Exception occurred while fetching companies for user '{request.UserId}' in domain '{domain.Domain}'. {ex.Message}");
                        }
                    }
                }
                else
                {
                    // Reached when Domain is empty and Domains is null or has no entries.
                    _logger.LogWarning("GetUserCompaniesQuery: No domain provided for user '" + request.UserId + "'. Returning empty list.");
                }

                return companies;
            }
        }
    }
