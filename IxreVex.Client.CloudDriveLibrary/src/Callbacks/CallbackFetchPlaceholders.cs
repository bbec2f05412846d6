using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.CloudDriveLibrary.Models.Enums;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;
using IxreVex.Client.Common.Helpers;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks
{
    /// <summary>
    /// Handles the fetching of placeholders within a cloud drive environment.
    /// </summary>
    public class CallbackFetchPlaceholders : ICallbackFetchPlaceholders
    {

        /// <summary>
        /// Keyed by relative path, so at most one cancellation source is tracked per folder; Cancel
        /// and a finished fetch both remove the entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> FetchPlaceholdersCancellationTokens = new ConcurrentDictionary<string, CancellationTokenSource>();
        /// <summary>
        /// Regular expressions matched against the requesting process's command line; backslashes
        /// are escaped twice, once for C# and once for the regex.
        /// </summary>
        private readonly string[] ExcludedProcessesForFetchPlaceholders = new string[]
            {".*\\\\SearchProtocolHost\\.exe.*", ".*\\\\svchost\\.exe.*StorSvc"};

        private readonly IConfigService _configService;
        private readonly IExternalDelegatesService _externalDelegatesService;
        private readonly ILogger<CallbackFetchPlaceholders> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="CallbackFetchPlaceholders"/> class.
        /// </summary>
        /// <param name="configService">The configuration service to adjust runtime behavior.</param>
        /// <param name="externalDelegatesService">The service for handling external delegates.</param>
        /// <param name="logger">The logger for logging information and errors.</param>
        public CallbackFetchPlaceholders(
            IConfigService configService,
            IExternalDelegatesService externalDelegatesService,
            ILogger<CallbackFetchPlaceholders> logger)

        {
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _externalDelegatesService = externalDelegatesService ?? throw new ArgumentNullException(nameof(externalDelegatesService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }


        /// <summary>
        /// Handles the fetching of placeholders for a given cloud drive file or directory.
        /// </summary>
        /// <param name="CallbackInfo">Contains information about the cloud file being accessed.</param>
        /// <param name="CallbackParameters">Additional parameters related to the callback.</param>
        /// <remarks>
        /// This method is part of a callback system for handling operations in a cloud drive environment.
        /// It completes the request by transferring the placeholder list using CloudFilter (CloudAPI).
        /// </remarks>
        public void Handle(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters)
        {
            // The operation info ties the CfExecute call below to this specific callback request;
            // it must be built from the callback's own info.
            var operationInfo = CloudDriveHelper.CreateOperationInfo(in CallbackInfo, CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS);

            // The list is disposed at the end of the block, so CfExecute must run inside it while
            // the handle is still valid.
            using (var placeholders = new SafePlaceHolderList())
            {
                var status = NtStatus.STATUS_SUCCESS;
                // Here the list is always empty, so count is 0 and the folder is answered with no
                // children.
                var count = (uint)placeholders.Count;

                // The disable-on-demand-population flag marks the folder as fully populated, so
                // the system does not raise this callback again for the same folder.
                var transferHandle = CF_OPERATION_PARAMETERS.Create(new CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS()
                {
                    PlaceholderArray = placeholders.DangerousGetHandle(),
                    Flags = CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION,
                    PlaceholderCount = count,
                    PlaceholderTotalCount = count,
                    CompletionStatus = new Vanara.PInvoke.NTStatus((uint)status)
                });

                try
                {
                    // A failed CfExecute is only logged; the request is not completed a second
                    // time with an error status.
                    CfExecute(ref operationInfo, ref transferHandle).ThrowIfFailed();
                }
                catch (Exception ex)
                {
                    _logger.LogError($"CallbackFetchPlaceholders Exception caught: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Fetches placeholders for a specified directory asynchronously, applying a filter pattern and handling cancellation.
        /// </summary>
        /// <param name="relativePath">The relative path of the directory whose placeholders are to be fetched.</param>
        /// <param name="operationInfo">Information about the placeholder operation.</param>
        /// <param name="pattern">The filter pattern to determine which placeholders should be fetched.</param>
        /// <param name="cancellationToken">A token to cancel the fetch operation.</param>
        /// <param name="id">The unique identifier for the placeholder or the parent directory.</param>
        /// <returns>A task that represents the asynchronous fetch operation.</returns>
        private async Task FetchPlaceholdersAsync(
            string relativePath,
            CF_OPERATION_INFO operationInfo,
            string pattern,
            CancellationToken cancellationToken,
            string id)
        {
            try
            {
                var localPath = PathHelper.GetLocalFullPath(_configService.CloudDriveContext, relativePath);
                using var placeholders = new SafePlaceHolderList();
                var status = NtStatus.STATUS_SUCCESS;

                // The server list is awaited before any cancellation check, so a cancel that
                // arrives during this call only takes effect once the loop starts.
                var placeholdersFromServer = await _externalDelegatesService.ExternalDelegates.OnFetchPlaceholderDelegate(relativePath, id);

                foreach (var placeholder in placeholdersFromServer)
                {
                    // Returning here leaves the request without a CfExecute completion and leaves
                    // the token entry in the dictionary.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogWarning($"Fetch operation canceled for {relativePath} placeholder");
                        return;
                    }

                    if (MatchesPattern(placeholder.RelativeFileName, pattern))
                    {
                        placeholders.Add(CloudDriveHelper.CreatePlaceholderInfo(placeholder));
                    }
                }

                // PlaceholderCount and PlaceholderTotalCount are both set to the full count, so
                // the whole listing is sent as one batch, for example 12 of 12.
                var count = (uint)placeholders.Count;
                var placeholderCount = placeholders.Count;

                CF_OPERATION_PARAMETERS parameters = CF_OPERATION_PARAMETERS.Create(
                    new CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS()
                    {
                        PlaceholderArray = placeholders.DangerousGetHandle(),
                        Flags = CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION,
                        PlaceholderCount = count,
                        PlaceholderTotalCount = count,
                        CompletionStatus = new Vanara.PInvoke.NTStatus((uint)status)
                    });

                // A failed result is logged but does not throw, so the catch block and its
                // unsuccessful completion are not reached for this case.
                var result = CfExecute(ref operationInfo, ref parameters);
                if (!result.Succeeded)
                {
                    _logger.LogCritical($"Failed to execute CfExecute for {relativePath}, HRESULT: {result.Code}, while fetching placeholder");
                }

                // The entry is removed only on this path; the exception path and the cancelled
                // return leave it in place.
                FetchPlaceholdersCancellationTokens.TryRemove(relativePath, out _);
            }
            catch (Exception ex)
            {
                _logger.LogCritical($"Error in LoadPlaceholdersAsync for {relativePath}: {ex.Message}", ex);

                // Completing with STATUS_UNSUCCESSFUL answers the system so the request does not
                // stay pending after an exception.
                CompleteOperation(operationInfo, NtStatus.STATUS_UNSUCCESSFUL);
            }
        }

        /// <summary>
        /// Cancels the ongoing operation based on the provided callback information.
        /// </summary>
        /// <param name="CallbackInfo">Callback information for the operation to cancel.</param>
        /// <param name="CallbackParameters">Parameters related to the cancellation operation.</param>
        public void Cancel(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters)
        {
            // This must produce the same relative path used as the dictionary key, or TryRemove
            // finds nothing and the fetch keeps running.
            var relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, CallbackInfo);

            _logger.LogWarning("Cancel fetching of placeholders " + CallbackInfo.NormalizedPath);

            // TryRemove before Cancel means a second cancel for the same path finds no entry and
            // does nothing.
            if (FetchPlaceholdersCancellationTokens.TryRemove(relativePath, out var tokenSource))
            {
                tokenSource.Cancel();

                _logger.LogWarning("Fetching of Placeholders Cancelled" + CallbackInfo.NormalizedPath);
            }
        }

        /// <summary>
        /// Determines whether to cancel a fetch operation based on the process information of the callback.
        /// </summary>
        /// <param name="callbackInfo">Callback information containing process details.</param>
        /// <returns>True if the fetch operation should be canceled; otherwise, false.</returns>
        private bool ShouldCancelFetch(CF_CALLBACK_INFO callbackInfo)
        {
            // ProcessInfo is a native pointer supplied with the callback and is only read while
            // the callback is active.
            var processInfo = Marshal.PtrToStructure<CF_PROCESS_INFO>(callbackInfo.ProcessInfo);

            // Returns true when any excluded pattern matches; a command line matching several
            // patterns still gives one true.
            return ExcludedProcessesForFetchPlaceholders.Any(process => Regex.IsMatch(processInfo.CommandLine, process));
        }

        /// <summary>
        /// Cancels the current fetch operation for placeholders in the cloud drive.
        /// </summary>
        /// <param name="opInfo">The operation information detailing the current cloud drive operation.</param>
        private void CancelFetchOperation(CF_OPERATION_INFO opInfo)
        {
            // An empty array with zero counts and an aborted status completes the request without
            // adding any children.
            var cancelHandle = CF_OPERATION_PARAMETERS.Create(
                new CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS()
                {
                    PlaceholderArray = IntPtr.Zero,
                    Flags = CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_NONE,
                    PlaceholderCount = 0,
                    PlaceholderTotalCount = 0,
                    CompletionStatus = new Vanara.PInvoke.NTStatus((uint)NtStatus.STATUS_CLOUD_FILE_REQUEST_ABORTED)
                });
            var result = CfExecute(ref opInfo, ref cancelHandle);
            _logger.LogInformation($"Placeholder fetch cancelation result: {result}");
        }

        /// <summary>
        /// Determines if a file name matches a specific pattern. (CallbackFetchPlaceholders default implementation does not use patterns besides the root '*', hence omitting the actual file name matching.)
        /// </summary>
        /// <param name="fileName">The name of the file to check.</param>
        /// <param name="pattern">The pattern to match the file name against.</param>
        /// <returns>True if the file name matches the pattern; otherwise, false.</returns>
        private bool MatchesPattern(string fileName, string pattern)
        {
            // Every name is accepted, so the pattern argument has no effect on which placeholders
            // are sent.
            return true;
        }

        /// <summary>
        /// Completes the operation related to a cloud drive callback with a specified NT status.
        /// </summary>
        /// <param name="operationInfo">Operation information related to the cloud drive operation.</param>
        /// <param name="status">NT status indicating the result of the operation.</param>
        public void CompleteOperation(CF_OPERATION_INFO operationInfo, NtStatus status)
        {
            // Only the completion status is set; the array pointer and counts keep their default
            // zero values.
            CF_OPERATION_PARAMETERS myParameters = CF_OPERATION_PARAMETERS.Create(new CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS()
            {
                CompletionStatus = new Vanara.PInvoke.NTStatus((uint)status),
            });


            try
            {
                CfExecute(ref operationInfo, ref myParameters).ThrowIfFailed();
            }
            catch (Exception ex)
            {
                _logger.LogError("Callback_Fetch_Placeholder: Exception caught: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Handles a callback from the cloud drive by executing a fetch placeholder operation.
        /// </summary>
        /// <param name="CallbackInfo">Information about the cloud drive file being accessed.</param>
        /// <param name="CallbackParameters">Additional parameters related to the callback.</param>
        void ICallbackHandler.Handle(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters)
        {
            // Explicit interface members forward to the public methods so both call paths share
            // one implementation.
            Handle(in CallbackInfo, in CallbackParameters);
        }

        /// <summary>
        /// Cancels a cloud drive operation based on the provided callback information and parameters.
        /// </summary>
        /// <param name="CallbackInfo">Callback information related to the cloud drive operation.</param>
        /// <param name="CallbackParameters">Parameters related to the cloud drive operation callback.</param>
        void ICallbackCancelHandler.Cancel(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters)
        {
            Cancel(in CallbackInfo, in CallbackParameters);
        }
    }
}
