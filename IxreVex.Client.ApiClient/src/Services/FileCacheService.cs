using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using IxreVex.Client.ApiClient.Clients;
using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.ApiClient.Models;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.Exceptions;

namespace IxreVex.Client.ApiClient.Services
{
    /// <summary>
    /// File operations on the file-cache host of a domain. Every change is a client-journal entry
    /// (PUT api/clientjournal); the upload of content goes to the URL the journal answer gives, the
    /// download comes from the share's virtual file content. As in ClientGatewayService, a blocked
    /// domain is skipped without a network call and a failing one is blocked.
    /// </summary>
    public class FileCacheService : BaseService, IFileCacheService
    {
        private const string ClientJournalUrl = "api/clientjournal";
        private readonly ICustomHttpClientFactory _customHttpClientFactory;
        private readonly DomainBlocklist _domainBlocklist;
        private readonly IInternetConnectionMonitorService _internetConnectionMonitorService;

        public FileCacheService(ILogger<BaseService> logger, ICustomHttpClientFactory customHttpClientFactory, DomainBlocklist domainBlocklist, IInternetConnectionMonitorService internetConnectionMonitorService) : base(logger)
        {
            _customHttpClientFactory = customHttpClientFactory;
            _domainBlocklist = domainBlocklist;
            _internetConnectionMonitorService = internetConnectionMonitorService;
        }

        /// <summary>
        /// Downloads the content into a new file in the app folder's FileCache folder and returns its
        /// path (the caller deletes it once used); "" on failure. Offline, the NoInternetConnectionException
        /// reaches the caller, as does a cancellation.
        /// </summary>
        public async Task<string> GetFileAsync(string shareId, string virtualFileId, string domain, Action<int> progressCallback = null, CancellationToken cancellationToken = default)
        {
            var cachedFilePath = string.Empty;
            var requestUrl = $"api/shares/{shareId}/virtualFiles/{virtualFileId}/content";
            await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                var request = await client.CreateHttpRequest<object>(requestUrl, HttpMethod.Get, null);
                using var response = await client.ExecuteAsyncWithProgress(request, progressCallback, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    var folder = Path.Combine(FilePaths.GetLocalUserApplicatonFolderPath(), "FileCache");
                    Directory.CreateDirectory(folder);
                    var path = Path.Combine(folder, Guid.NewGuid().ToString("N"));
                    using (var file = File.Create(path))
                    {
                        await response.Content.CopyToAsync(file, cancellationToken);
                    }
                    cachedFilePath = path;
                }
                else
                {
                    _logger.LogError($"Response to http request to get file content was not success ({response.StatusCode})");
                }
                return response.StatusCode;
            });
            return cachedFilePath;
        }

        /// <summary>
        /// Sends the journal entry of a new file or version. The answer carries the server's record
        /// and, for content, the upload URL; null when the domain is blocked or the call failed.
        /// </summary>
        public async Task<UploadClientJournalResponse> UploadFileMetadata(PutClientJournalDto body, string domain)
        {
            return await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                var request = await client.CreateHttpRequest(ClientJournalUrl, HttpMethod.Put, body);
                var response = await client.ExecuteAsync<UploadClientJournalResponse>(request);
                _logger.LogInformation($"Response to http request to upload file metadata: {response.StatusCode}");
                return response.Content;
            });
        }

        /// <summary>
        /// Sends the file's content to the upload URL (which may be on another host). Not retried:
        /// the content is read from disk once. Returns the server's record, null on failure.
        /// </summary>
        public async Task<VirtualFileDto> UploadFileContentAsync(string filePath, long size, string uploadUrl, string domain, CancellationToken cancellationToken = default, string? originalFilePath = "")
        {
            _logger.LogInformation($"Uploading {size} bytes of \"{filePath}\" {originalFilePath}");
            return await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var request = new HttpRequestMessage(HttpMethod.Put, uploadUrl) { Content = new StreamContent(stream) };
                request.Content.Headers.ContentLength = size;
                using var response = await client.ExecuteAsyncWithoutRetry(request, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogError($"Response to http request to upload file content was not success ({response.StatusCode})");
                    return null;
                }
                var content = JsonConvert.DeserializeObject<ResponseObject<VirtualFileDto>>(await response.Content.ReadAsStringAsync());
                return content?.Data;
            });
        }

        public Task<HttpResponseMessage> RenameFileAsync(PutClientJournalDto dto, string domain) => SendJournalAsync(dto, domain);

        public Task<HttpResponseMessage> DeleteFileAsync(PutClientJournalDto dto, string domain) => SendJournalAsync(dto, domain);

        public Task<HttpResponseMessage> MoveFileAsync(PutClientJournalDto dto, string domain) => SendJournalAsync(dto, domain);

        /// <summary>
        /// The lock or unlock journal entry (the event type says which); true when the server took it.
        /// </summary>
        public async Task<bool> LockOrUnlockFileAsync(PutClientJournalDto dto, string domain)
        {
            var response = await SendJournalAsync(dto, domain);
            return response is { IsSuccessStatusCode: true };
        }

        /// <summary>
        /// The server's response as it is (the caller reads its status); null when the domain is
        /// blocked or the call failed.
        /// </summary>
        private async Task<HttpResponseMessage> SendJournalAsync(PutClientJournalDto dto, string domain)
        {
            return await ExecuteWithDomainCheckAsync(domain, async client =>
            {
                var request = await client.CreateHttpRequest(ClientJournalUrl, HttpMethod.Put, dto);
                var response = await client.ExecuteAsync(request);
                _logger.LogInformation($"Response to http request for journal event {dto.ClientJournalEventType}: {response.StatusCode}");
                return response;
            });
        }

        /// <summary>
        /// Like ClientGatewayService's: null when the domain is blocked (no call), when the call throws
        /// (the domain is then blocked) or when it yields null while online (blocked too). Being offline
        /// and cancellation are not the server's fault: their exceptions reach the caller.
        /// </summary>
        private async Task<T> ExecuteWithDomainCheckAsync<T>(string domain, Func<FileCacheApiClient, Task<T>> action)
        {
            if (!_domainBlocklist.IsAllowed(domain))
            {
                _logger.LogWarning($"Domain '{domain}' is currently blocked. Skipping request.");
                return default!;
            }

            var client = new FileCacheApiClient(domain, _logger, _customHttpClientFactory);

            try
            {
                var response = await action(client);
                if (_internetConnectionMonitorService.IsConnected && response == null)
                {
                    _domainBlocklist.Block(domain);
                    _logger.LogWarning($"Received null response from domain '{domain}', marking as unavailable.");
                }
                return response;
            }
            catch (Exception ex) when (ex is not NoInternetConnectionException and not OperationCanceledException)
            {
                _domainBlocklist.Block(domain);
                _logger.LogError(ex, $"Exception occurred while accessing domain '{domain}', marking as unavailable.");
                return default!;
            }
        }
    }
}
