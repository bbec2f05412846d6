/*
 * Abstracts how HttpClient instances are made, so BaseApiClient can get one for a given domain
 * string.
 */
namespace IxreVex.Client.ApiClient.Interfaces
{
    public interface ICustomHttpClientFactory
    {
        HttpClient CreateClient(string domain);
    }
}
