/*
 * Hands out HttpClients from IHttpClientFactory, each preset for one gateway domain with a base
 * address, a JSON Accept header and a ten-minute timeout.
 */
using IxreVex.Client.ApiClient.Interfaces;

namespace IxreVex.Client.ApiClient.Services
{
    public class CustomHttpClientFactory : ICustomHttpClientFactory
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public CustomHttpClientFactory(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public HttpClient CreateClient(string domain)
        {
            var client = _httpClientFactory.CreateClient();

            // A domain string that is not an absolute URI makes new Uri throw here.
            client.BaseAddress = new Uri(domain);

            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.Timeout = TimeSpan.FromMinutes(10);

            return client;
        }
    }
}
