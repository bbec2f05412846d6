/*
 * Turns a failed HTTP call into a critical log entry plus a thrown exception, for derived services
 * to call from their catch blocks. Each HandleErrorInHttpRequest overload checks whether a
 * response arrived and routes to the matching HandleStatusNotOk. That method builds the log text
 * and passes it to LogAndThrowException, so every path ends by throwing rather than returning.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Models;
using System.Net;
using System.Net.Http;

namespace IxreVex.Client.ApiClient.Services
{
    public class BaseService
    {
        protected readonly ILogger<BaseService> _logger;

        public BaseService(ILogger<BaseService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// With a response, the status code and content go into the log text; with null, only the
        /// URL and the exception do.
        /// </summary>
        protected void HandleErrorInHttpRequest<T>(Exception ex, ApiResponse<T>? response, string requestUrl)
        {
            if (response is not null)
            {
                HandleStatusNotOk(requestUrl, response.StatusCode, response.Content, ex);
            }
            else
            {
                HandleStatusNotOk(requestUrl, ex);
            }
        }

        /// <summary>
        /// Same routing as the ApiResponse overload, for a raw HttpResponseMessage.
        /// </summary>
        protected void HandleErrorInHttpRequest(Exception ex, HttpResponseMessage? response, string requestUrl)
        {
            if (response is not null)
            {
                HandleStatusNotOk(requestUrl, response.StatusCode, response.Content, ex);
            }
            else
            {
                HandleStatusNotOk(requestUrl, ex);
            }
        }

        protected void HandleStatusNotOk(string requestUrl, HttpStatusCode statusCode, object content, Exception ex)
        {
            // Interpolating ex writes its full ToString text into the log, including the type,
            // message and stack trace.
            var errorMessage = $"An error occurred while processing the request {requestUrl} get response code {statusCode} and content {content}. Exception is {ex}";
            LogAndThrowException(errorMessage, ex.Message);
        }

        protected void HandleStatusNotOk(string requestUrl, Exception ex)
        {
            var errorMessage = $"An error occurred while processing the request {requestUrl}. Exception is {ex}";
            LogAndThrowException(errorMessage, ex.Message);
        }

        /// <summary>
        /// The thrown Exception carries only the original message, so callers see the short text
        /// while the critical log keeps the detail.
        /// </summary>
        private void LogAndThrowException(string logMessage, string exceptionErrorMessage)
        {
            _logger.LogCritical("Exception while making request: " + logMessage);
            throw new Exception(exceptionErrorMessage);
        }
    }
}
