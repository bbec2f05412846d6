/*
 * Sends authenticated HTTP requests for the API clients and wraps most sends in a retry policy
 * that can also renew the bearer token. Each retried call sends a clone of the caller's request on
 * every attempt, stamped with the access token the authentication service holds at that moment, so
 * a token refreshed during a retry is used on the next attempt. Typed calls read the final body
 * and deserialize it with Newtonsoft.Json into an ApiResponse that also carries the status. The
 * progress variant streams the body through a ProgressStream. Requests are built by
 * CreateHttpRequest and then passed to one of the execute methods.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Polly;
using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.ApiClient.Models;
using IxreVex.Client.ApiClient.Services;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.Exceptions;
using IxreVex.Client.Infrastructure.Interfaces;
using System.Net.Sockets;
using System.Text;

namespace IxreVex.Client.ApiClient.Clients
{
    public class BaseApiClient
    {
        /// <summary>
        /// Shared by every send. Its default Authorization header is set at construction and
        /// replaced after each successful token refresh, which is what the GetAsync call in
        /// ExecuteGetAsync relies on, since that call adds no per-request header.
        /// </summary>
        public readonly HttpClient _client;
        private readonly ICustomHttpClientFactory _customHttpClientFactory;
        private readonly ILogger<BaseService> _logger;
        private IAuthenticationService _authenticationService;
        private IInternetConnectionMonitorService _internetService;

        public BaseApiClient(string domainUrl, ILogger<BaseService> logger, ICustomHttpClientFactory customHttpClientFactory)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Both services come from the CommunityToolkit default service locator rather than the
            // constructor, so that locator must be configured before any client is built;
            // GetRequiredService throws when a service is not registered.
            _authenticationService = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<IAuthenticationService>();
            _internetService=CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<IInternetConnectionMonitorService>();
            var tokenInfo = _authenticationService.TokenInfo;


            _customHttpClientFactory = customHttpClientFactory;
            _client = _customHttpClientFactory.CreateClient(domainUrl);
            // The token current at construction becomes the default header, and
            // ExecuteAsyncWithoutRetry sends with only this header unless a later refresh has
            // replaced it.
            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenInfo.AccessToken);
        }

        private IAsyncPolicy<HttpResponseMessage> RetryPolicy()
        {
            // A fresh policy is built per call, so no retry state is shared between requests. Any
            // non-success status except 403 is retried: a 500 is retried, while a 403 is returned
            // at once. The three delays allow at most three retries, four attempts in all: the
            // first retry runs immediately, then after 3 s, then after 7 s. When the retries are
            // used up, the last response is returned rather than thrown.
            return Policy
                .HandleResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode &&
                    r.StatusCode != System.Net.HttpStatusCode.Forbidden)
                .Or<HttpRequestException>(ex =>
                {
                    var socketEx = ex.InnerException as SocketException;
                    if (socketEx != null)
                    {
                        // Socket causes that mean no network, or a host that is unreachable or
                        // refuses the connection, are not retried, so the exception reaches the
                        // caller. Any other HttpRequestException is retried, including one with no
                        // socket cause.
                        switch (socketEx.SocketErrorCode)
                        {
                            case SocketError.NetworkUnreachable:
                            case SocketError.TimedOut:
                            case SocketError.ConnectionRefused:
                            case SocketError.HostUnreachable:
                                return false;
                        }
                    }

                    return true;
                })
                .WaitAndRetryAsync(
                    new[]
                    {
                        TimeSpan.Zero,
                        TimeSpan.FromSeconds(3),
                        TimeSpan.FromSeconds(7),
                    },
                    onRetryAsync: async (delegateResult, timeSpan, retryCount, context) =>
                    {
                        if (delegateResult.Exception != null)
                        {
                            _logger.LogWarning("Request failed due to exception: " + delegateResult.Exception.Message);
                        }
                        // Both 401 and 404 start a refresh with the stored refresh token before
                        // the next attempt. If the refresh does not return Authenticated, the next
                        // attempt still runs with the old token.
                        if (delegateResult.Result?.StatusCode == System.Net.HttpStatusCode.Unauthorized ||
                            delegateResult.Result?.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            _logger.LogInformation("Received Unauthorized. Attempting token refresh");

                            var authenticationState = await _authenticationService.RefreshAuthorization(_authenticationService.TokenInfo.RefreshToken);
                            if (authenticationState == AuthenticationState.Authenticated)
                            {
                                _logger.LogInformation("Token refresh successful. Retrying request with new token.");
                                // Updating the default header covers plain GetAsync calls; the
                                // cloned requests read the new token from TokenInfo on their own.
                                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _authenticationService.TokenInfo.AccessToken);
                            }
                        }
                        return;
                    });
        }
        /// <summary>
        /// Returns the last response, whatever its status. Exceptions that are not retried, or that
        /// remain after the last retry, propagate to the caller.
        /// </summary>
        public async Task<HttpResponseMessage> ExecuteAsync(HttpRequestMessage request)
        {
            _logger.LogInformation($"Executing HTTP request method: {request.Method} uri: {request.RequestUri}");
            return await RetryPolicy().ExecuteAsync(async () =>
            {
                // An HttpRequestMessage can be sent only once, so each attempt sends a copy and
                // the caller's own request stays unsent.
                var requestWithFreshToken = CloneHttpRequestMessage(request);
                requestWithFreshToken.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _authenticationService.TokenInfo.AccessToken);
                return await _client.SendAsync(requestWithFreshToken);
            });
        }

        /// <summary>
        /// Sends the caller's request itself, once, with no cloning, token stamping or refresh, so
        /// that request cannot be sent again afterwards.
        /// </summary>
        public async Task<HttpResponseMessage> ExecuteAsyncWithoutRetry(HttpRequestMessage request, CancellationToken cancellationToken = default)
        {
            _logger.LogInformation($"Executing HTTP request method: {request.Method} uri: {request.RequestUri}");
            return await _client.SendAsync(request, cancellationToken);
        }
        public async Task<HttpResponseMessage> ExecuteAsyncWithProgress(HttpRequestMessage request, Action<int> progressCallback = null, CancellationToken cancellationToken = default)
        {
            _logger.LogInformation($"Executing HTTP request method: {request.Method} uri: {request.RequestUri}");
            return await RetryPolicy().ExecuteAsync(async () =>
            {

                // The check runs before every attempt, so losing the connection between retries
                // ends the call with this exception instead of making another send.
                if (!_internetService.IsConnected)
                {
                    throw new NoInternetConnectionException();
                }
                var requestWithFreshToken = CloneHttpRequestMessage(request);
                requestWithFreshToken.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _authenticationService.TokenInfo.AccessToken);

                // ResponseHeadersRead makes SendAsync return as soon as the headers arrive,
                // leaving the body to be read through the progress stream as the caller consumes
                // it.
                var response = await _client.SendAsync(requestWithFreshToken, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogWarning($"Request failed with status code {response.StatusCode}");
                    // This unwrapped failure goes back to the policy, which retries it like any
                    // other non-success status.
                    return response;
                }

                // The Content-Length header is passed as the total, or -1 when the server sends
                // none.
                var progressStream = new ProgressStream(
                    await response.Content.ReadAsStreamAsync(cancellationToken),
                    response.Content.Headers.ContentLength ?? -1,
                    progressCallback);

                // A new response is needed to carry the wrapped stream. It starts without headers,
                // so both header sets are copied below, and RequestMessage points at the caller's
                // request rather than the clone.
                var newResponse = new HttpResponseMessage(response.StatusCode)
                {
                    Content = new StreamContent(progressStream),
                    ReasonPhrase = response.ReasonPhrase,
                    RequestMessage = request,
                    Version = response.Version
                };

                foreach (var header in response.Headers)
                {
                    newResponse.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                foreach (var header in response.Content.Headers)
                {
                    newResponse.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                return newResponse;
            });
        }
        public async Task<ApiResponse<T>> ExecuteAsync<T>(HttpRequestMessage request)
        {

            _logger.LogInformation($"Executing HTTP request method: {request.Method} uri: {request.RequestUri}");
            HttpResponseMessage response = await RetryPolicy().ExecuteAsync(async () =>
            {
                var requestWithFreshToken = CloneHttpRequestMessage(request);
                requestWithFreshToken.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _authenticationService.TokenInfo.AccessToken);

                return await _client.SendAsync(requestWithFreshToken);
            });

            // The body is read and deserialized whatever the status, so on a final failure Content
            // holds whatever the error body parses to, or the default when it is not JSON.
            string responseContent = await response.Content.ReadAsStringAsync();
            _logger.LogInformation($"Received response status: {response.StatusCode}");


            return new ApiResponse<T>()
            {
                StatusCode = response.StatusCode,
                Content = DeserializeResponseContent<T>(response, responseContent),
            };
        }

        /// <summary>
        /// A failed response whose body is not JSON (an error page, say) gives the default
        /// content instead of throwing, so the caller still sees the status.
        /// </summary>
        private T DeserializeResponseContent<T>(HttpResponseMessage response, string responseContent)
        {
            try
            {
                // The filter below does not catch a JsonException on a successful response, so
                // that exception propagates to the caller.
                return JsonConvert.DeserializeObject<T>(responseContent);
            }
            catch (JsonException ex) when (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning($"Could not parse error response body: {ex.Message}");
                return default;
            }
        }
        public async Task<ApiResponse<T>> ExecuteGetAsync<T>(string requestUrl)
        {
            _logger.LogInformation("Executing GET request: " + requestUrl);
            try
            {
                // No clone is needed here because GetAsync builds a new request on every attempt,
                // carrying the client's default Authorization header.
                HttpResponseMessage response = await RetryPolicy().ExecuteAsync(() =>
                {
                    return _client.GetAsync(requestUrl);
                });

                if (response is not null)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    _logger.LogInformation($"Received response status code: {response.StatusCode} for GET {requestUrl}");
                    return new ApiResponse<T>()
                    {
                        StatusCode = response.StatusCode,
                        Content = DeserializeResponseContent<T>(response, responseContent)
                    };
                }
                else
                {
                    _logger.LogWarning($"Request failed or was not successful. StatusCode: {response?.StatusCode}, URL: {requestUrl}");
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into a null result, including unretried
                // socket errors and a body that fails to parse on a successful response, so
                // callers must handle null.
                _logger.LogError("Exception while executing request to " + requestUrl + ": " + ex.Message);
            }

            return null;
        }


        public async Task<HttpRequestMessage> CreateHttpRequest<T>(string requestUrl, HttpMethod httpMethod, T dto)
        {

            _logger.LogInformation($"Creating HTTP request method: {httpMethod} url: {requestUrl}");
            var requestMessage = new HttpRequestMessage(httpMethod, requestUrl);

            // A null dto gives a request with no body. Otherwise the dto is serialized with
            // default Newtonsoft settings as UTF-8 JSON.
            if (dto is not null)
            {
                string postBody = JsonConvert.SerializeObject(dto);
                requestMessage.Content = new StringContent(postBody, Encoding.UTF8, "application/json");
            }
            return requestMessage;
        }

        private HttpRequestMessage CloneHttpRequestMessage(HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri);

            // Copy headers from original request
            foreach (var header in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            // If there's content, copy that too
            if (request.Content != null)
            {
                // The whole body is buffered in memory for every attempt. The content headers are
                // copied below so that Content-Type and similar headers carry over, since
                // StreamContent does not set them itself.
                var ms = new MemoryStream();
                request.Content.CopyToAsync(ms).Wait();
                ms.Position = 0;
                clone.Content = new StreamContent(ms);

                // Copy headers from original request content
                foreach (var header in request.Content.Headers)
                {
                    clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            return clone;
        }
    }
}
