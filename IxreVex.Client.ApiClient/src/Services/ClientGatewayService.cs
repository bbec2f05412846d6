/*
 * Fetches shares, companies, the user profile, the full profile, catch-up data, devices and
 * virtual files from a per-domain gateway, and creates public links. Every call goes through
 * ExecuteWithDomainCheckAsync, which skips domains on the shared DomainBlocklist and builds a
 * fresh ClientGatewayApiClient for the domain. It then runs the request and blocks the domain if
 * the call throws, or if it returns null while the connection monitor reports online. The public
 * methods treat a null response like a non-success status and return the default they started
 * with: an empty list, a fresh DTO or null, rather than throwing.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using IxreVex.Client.ApiClient.Clients;
using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.ApiClient.Models;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.PublicLink;
using IxreVex.Client.Common.Models.DTOs.Shares;
using System.Net;
using System.Net.Http;

namespace IxreVex.Client.ApiClient.Services
{
    public class ClientGatewayService : BaseService, IClientGatewayService
    {
        /// <summary>
        /// This is the same logger instance the base class stores in _logger. This copy is what the
        /// methods pass when they build their own ClientGatewayApiClient.
        /// </summary>
        private ILogger<BaseService> logger;
        private ICustomHttpClientFactory customHttpClientFactory;
        /// <summary>
        /// A domain blocked here is skipped by later calls through ExecuteWithDomainCheckAsync for
        /// as long as IsAllowed rejects it.
        /// </summary>
        private readonly DomainBlocklist _domainBlocklist;
        /// <summary>
        /// Consulted only to decide whether a null response means the domain is down or the device
        /// is offline.
        /// </summary>
        private readonly IInternetConnectionMonitorService _intertInternetConnectionMonitorService;

        public ClientGatewayService(ILogger<BaseService> logger, ICustomHttpClientFactory customHttpClientFactory, DomainBlocklist domainBlocklist, IInternetConnectionMonitorService internetConnectionMonitorService) : base(logger)
        {
            this.logger = logger;
            this.customHttpClientFactory = customHttpClientFactory;
            _domainBlocklist = domainBlocklist;
            _intertInternetConnectionMonitorService = internetConnectionMonitorService;
        }

        public async Task<List<ShareDto>> GetUserSharesAsync(string userId, bool includeAssociations, string domain)
        {
            // Starts empty, so a blocked domain, a failed request or a non-OK status all yield an
            // empty list rather than null.
            List<ShareDto> shares = new List<ShareDto>();
            var requestUrl = $"/api/users/{userId}/shares?includeAssociations={includeAssociations}";
            var response = await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                return await client.ExecuteGetAsync<ResponseObjectForLists<ShareDto>>(requestUrl);
            });
            if (response != null)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var content = response.Content;
                    // Sorted by Name, so callers get shares in name order whatever order the
                    // server sent.
                    shares = content.Data.OrderBy(x => x.Name).ToList();
                    _logger.LogInformation($"Response to http request to get shares was success ({response.StatusCode}), got {shares.Count} share(s)");
                }
                else
                {
                    _logger.LogError($"Response to http request to get shares was not success ({response.StatusCode})");
                }
            }

            return shares;
        }

        public async Task<List<CompanyDto>> GetUserCompaniesAsync(string userId, string domain)
        {
            List<CompanyDto> companies = new List<CompanyDto>();
            string requestUrl = "/api/users/" + userId + "/companies";
            _logger.LogInformation("Request sent to retrieve user companies: " + requestUrl);
            var response = await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                return await client.ExecuteGetAsync<ResponseObjectForLists<CompanyDto>>(requestUrl);
            });
            if (response != null)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var content = response.Content;
                    companies = content.Data.ToList();
                    // Picks the word for the log text: a count of 1 logs "1 company", and 3 logs
                    // "3 companies".
                    var companyString = companies.Count < 2 ? "company" : "companies";
                    _logger.LogInformation($"Response to http request to get user companies was success ({response.StatusCode}), got {companies.Count} {companyString}");
                }
                else
                {
                    _logger.LogError($"Response to http request to get user companies was not success ({response.StatusCode})");
                }
            }

            return companies;
        }

        public async Task<UserDto> GetUserAsync(string userId, string domain)
        {
            // A fresh UserDto, not null, is returned when the request is skipped, fails or gets a
            // non-OK status. Callers therefore cannot detect failure with a null check.
            UserDto user = new UserDto();
            string requestUrl = "/api/users/" + userId + "/userprofile";
            _logger.LogInformation("Request sent to get user: " + requestUrl);
            var response = await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                return await client.ExecuteGetAsync<ResponseObject<UserDto>>(requestUrl);
            });
            if (response != null)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var content = response.Content;
                    user = content.Data;
                    _logger.LogInformation($"Response to http request to get user was success ({response.StatusCode})");
                }
                else
                {
                    _logger.LogError($"Response to http request to get user was not success ({response.StatusCode})");
                }
            }

            return user;
        }

        public async Task<ClientLoginDto?> GetFullProfileAsync(string domain)
        {
            // The return type is nullable, but every failure path returns this empty
            // ClientLoginDto. Null comes back only if the server answers OK with null Data.
            ClientLoginDto clientLogin = new ClientLoginDto();
            var requestUrl = $"/api/client/fullprofile?tick={1}&api={1}&associationRequired=false";
            _logger.LogInformation("Request sent to get full profile: " + requestUrl);
            var response = await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                return await client.ExecuteGetAsync<ResponseObject<ClientLoginDto>>(requestUrl);
            });
            if (response != null)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var content = response.Content;
                    clientLogin = content.Data;
                    _logger.LogInformation($"Response to http request to get full profile was success ({response.StatusCode})");
                }
                else
                {
                    _logger.LogError($"Response to http request to get full profile was not success ({response.StatusCode})");
                }
            }

            return clientLogin;
        }

        public async Task<CatchupDto?> CatchupAsync(string token, string shareId, long tickFrom, long tickTake, long tickStart, string domain)
        {
            CatchupDto catchup = new CatchupDto();
            // The token and the tick range travel in the query string. The body is read as
            // CatchupDto directly, without the ResponseObject wrapper the other calls use.
            var requestUrl = $"/api/client/catchup?token={token}&shareId={shareId}&tickFrom={tickFrom}&tickTake={tickTake}&tickStart={tickStart}";
            var response = await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                return await client.ExecuteGetAsync<CatchupDto>(requestUrl);
            });
            // A non-OK status or a skipped request falls through to the empty CatchupDto created
            // above.
            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                catchup = response.Content;
                var number = catchup.RfVirtualFiles.Count;
            }
            return catchup;
        }

        public async Task<PublicLinkResultDto?> CreatePublicLinkAsync(CreatePublicLinkDto Dto, string domain)
        {
            var client = new ClientGatewayApiClient(domain, logger, customHttpClientFactory);
            PublicLinkResultDto publicLink = new PublicLinkResultDto();
            var requestUrl = $"api/publiclinks";
            // The POST request, with Dto as its body, is built by a separate client before the
            // domain check. It is then sent by the client that ExecuteWithDomainCheckAsync
            // creates. For a blocked domain it is built but never sent.
            HttpRequestMessage request = await client.CreateHttpRequest(requestUrl, HttpMethod.Post, Dto);
            var response = await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                return await client.ExecuteAsync<ResponseObject<PublicLinkResultDto>>(request);
            });
            // Only 201 Created counts as success here; any other status, 200 OK included, returns
            // the empty PublicLinkResultDto.
            if (response != null && response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                var content = response.Content;
                publicLink = content.Data;
            }
            return publicLink;
        }

        public async Task<List<DeviceDto>?> GetUserDevices(string domain, string userId)
        {
            var client = new ClientGatewayApiClient(domain, logger, customHttpClientFactory);
            List<DeviceDto> devices = new();
            string requestUrl = "api/users/" + userId + "/devices";
            _logger.LogInformation("Sending request to retrieve devices: " + requestUrl);
            var response = await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                return await client.ExecuteGetAsync<ResponseObjectForLists<DeviceDto>>(requestUrl);
            });
            if (response != null)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var content = response.Content;
                    // The list is used in the order the server sent it, unlike shares, which are
                    // sorted.
                    devices = content.Data;
                    _logger.LogInformation($"Response to http request to get devices was success ({response.StatusCode}), got {devices.Count} device(s)");
                }
                else
                {
                    _logger.LogError($"Response to http request to get devices was not success ({response.StatusCode})");
                }
            }
            return devices;
        }

        /// <summary>
        /// Declared non-nullable, yet it returns null on NotFound, on other error statuses, and
        /// when the domain is blocked or the request fails, so callers must check for null.
        /// </summary>
        public async Task<VirtualFileDto> GetVirtualFileAsync(string domain, string shareId, string virtualFileId)
        {
            var client = new ClientGatewayApiClient(domain, logger, customHttpClientFactory);
            var requestUrl = "/api/shares/" + shareId + "/virtualFiles/" + virtualFileId;
            var response = await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                return await client.ExecuteGetAsync<ResponseObject<VirtualFileDto>>(requestUrl);
            });
            if (response != null)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = response.Content.Data;
                    _logger.LogInformation($"Response to http request to get virtual file was success ({response.StatusCode})");
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // NotFound is treated as an expected outcome and returns null without an error
                    // log.
                    return null!;
                }
                else
                {
                    _logger.LogError($"Response to http request to get virtual file was not success ({response.StatusCode})");
                }
            }
            return null!;
        }

        private async Task<ApiResponse<T>> ExecuteWithDomainCheckAsync<T>(string domain, Func<ClientGatewayApiClient, Task<ApiResponse<T>>> action)
        {
            // A blocked domain returns null before any client is built or any request is sent.
            if (!_domainBlocklist.IsAllowed(domain))
            {
                _logger.LogWarning($"Domain '{domain}' is currently blocked. Skipping request.");
                return null!;
            }

            // A new ClientGatewayApiClient is made for each call and bound to this domain through
            // the custom HttpClient factory.
            var client = new ClientGatewayApiClient(domain, _logger, customHttpClientFactory);
            ApiResponse<T>? response = null;

            try
            {
                response = await action(client);

                // A null response marks the domain unavailable only while the device reports being
                // online. Offline, a null is expected and the domain stays allowed.
                if (_intertInternetConnectionMonitorService.IsConnected && response == null)
                {
                    _domainBlocklist.Block(domain);
                    _logger.LogWarning($"Received null response from domain '{domain}', marking as unavailable.");
                }

                return response;
            }
            catch (Exception ex)
            {
                // Any exception from the request blocks the domain regardless of connectivity and
                // is swallowed here, so callers see only a null response.
                _domainBlocklist.Block(domain);
                _logger.LogError(ex, $"Exception occurred while accessing domain '{domain}', marking as unavailable.");
                return null!;
            }
        }

    }
}
