using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.ApiClient.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace IxreVex.Client.Tests.Api;

public class DomainBlocklistTests
{
    private class CountingHttpClientFactory : ICustomHttpClientFactory
    {
        public int Calls;

        public HttpClient CreateClient(string domain)
        {
            Calls++;
            throw new InvalidOperationException("no request may be made for a blocked domain");
        }
    }

    [Fact]
    public async Task BlockedDomainIsSkippedWithoutARequest()
    {
        var blocklist = new DomainBlocklist();
        var httpClientFactory = new CountingHttpClientFactory();
        var service = new ClientGatewayService(NullLogger<BaseService>.Instance, httpClientFactory, blocklist, null);

        blocklist.Block("failing.example");
        var shares = await service.GetUserSharesAsync("user-1", true, "failing.example");

        Assert.Empty(shares);
        Assert.Equal(0, httpClientFactory.Calls);
        Assert.Equal(["failing.example"], blocklist.GetBlockedDomains());
        Assert.True(blocklist.IsAllowed("other.example"));
    }
}
