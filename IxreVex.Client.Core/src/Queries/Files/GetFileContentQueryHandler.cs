/*
 * Fetches a file through the file cache service for a share, version and domain, and returns the
 * cached file path with an optional application error. The validator declares all three
 * identifiers as required. During the fetch the cache service reports percentages through a
 * callback. UpdatePercentage throttles these with two fields kept between calls before passing
 * them to the request's own handler. An empty path becomes a server-unavailable error, and a
 * failure whose message mentions no internet connection becomes a no-connection error.
 * Cancellation and every other exception are rethrown.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Models;

namespace IxreVex.Client.Core.Controls.Queries.Files
{
    public class GetFileContentQueryValidator : AbstractValidator<GetFileContentQuery>
    {
        public GetFileContentQueryValidator()
        {
            RuleFor(x => x.ShareId).NotEmpty();
            RuleFor(x => x.VersionId).NotEmpty();
            RuleFor(x => x.Domain).NotEmpty();
        }
    }

    public class GetFileContentQueryHandler : IRequestHandler<GetFileContentQuery, (string cachedFilePath, ApplicationErrorType? error)>
    {
        private readonly IFileCacheService _fileCacheService;
        private readonly ILogger<GetFileContentQueryHandler> _logger;
        /// <summary>
        /// Time of the last forwarded progress report. MinValue means nothing has been sent yet, so
        /// the first change is forwarded at once.
        /// </summary>
        private DateTime _lastProgressUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Last percentage forwarded. Starting at -1 lets an initial 0 count as a change.
        /// </summary>
        private int _lastReportedPercentage = -1;

        public GetFileContentQueryHandler(IFileCacheService fileCacheService, ILogger<GetFileContentQueryHandler> logger)
        {
            _fileCacheService = fileCacheService;
            _logger = logger;
        }
        public async Task<(string cachedFilePath, ApplicationErrorType? error)> Handle(GetFileContentQuery request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _logger.LogInformation($"Handling GetFileContentQuery for ShareId: {request.ShareId}, VersionId: {request.VersionId}, Domain: {request.Domain}");

            try
            {
                var cachedFilePath = await _fileCacheService.GetFileAsync(request.ShareId, request.VersionId, request.Domain, (percentage) =>
                {
                    UpdatePercentage(request, percentage);
                },cancellationToken);
                if (cachedFilePath != string.Empty)
                {
                    _logger.LogInformation("Successfully retrieved file content.");
                    return (cachedFilePath, null);
                }
                else
                {
                    return (cachedFilePath, new ServerUnavailableError());
                }
            }
            catch (OperationCanceledException) 
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error occurred while retrieving file content for ShareId: {request.ShareId}, VersionId: {request.VersionId}, Domain: {request.Domain}. Exception: {ex.Message}");
                // The no-connection case is recognised by text in the exception message, not by
                // exception type.
                if (ex.Message.Contains("NoInternetConnectionException"))
                {
                    return (string.Empty, new NoInternetConnectionError());
                }
                throw;
            }
        }

        private void UpdatePercentage(GetFileContentQuery request, int percentage)
        {
            if (request.UpdatePercentageHandler == null) return;
            DateTime currentTime = DateTime.UtcNow;

            // Immediately return if the percentage has not changed
            if (percentage == _lastReportedPercentage)
            {
                return;
            }

            // Prepare the progress update if the percentage has changed
            bool isTimeToUpdate = _lastProgressUpdateTime == DateTime.MinValue || currentTime - _lastProgressUpdateTime >= TimeSpan.FromSeconds(1);
            bool isImportantUpdate = percentage == 100;

            // Report if it's time to update or if a significant update is made
            if (isTimeToUpdate || isImportantUpdate)
            {
                request.UpdatePercentageHandler.Invoke(percentage);
                _lastProgressUpdateTime = currentTime;
                _lastReportedPercentage = percentage;
            }
        }
    }
}
