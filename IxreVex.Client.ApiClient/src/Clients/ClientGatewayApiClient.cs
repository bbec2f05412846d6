using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.ApiClient.Services;

namespace IxreVex.Client.ApiClient.Clients
{
    /// <summary>
    /// All requests go to the "clientgateway." host under the given domain.
    /// </summary>
    public class ClientGatewayApiClient : BaseApiClient
    {
        public ClientGatewayApiClient(string domainUrl, ILogger<BaseService> logger, ICustomHttpClientFactory customHttpClientFactory) : base("https://clientgateway." + domainUrl, logger, customHttpClientFactory)
        {
        }
    }
}
