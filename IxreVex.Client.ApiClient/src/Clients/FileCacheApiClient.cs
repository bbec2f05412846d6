using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.ApiClient.Services;

namespace IxreVex.Client.ApiClient.Clients
{
    /// <summary>
    /// All requests go to the "filecache01." host under the given domain.
    /// </summary>
    public class FileCacheApiClient : BaseApiClient
    {
        public FileCacheApiClient(string domainUrl, ILogger<BaseService> logger, ICustomHttpClientFactory customHttpClientFactory) : base("https://filecache01." + domainUrl, logger, customHttpClientFactory)
        {
        }
    }
}
