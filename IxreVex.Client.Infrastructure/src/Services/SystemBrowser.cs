/*
 * Runs the interactive sign-in step for the OIDC client by opening the start URL in the default
 * browser and waiting for the redirect to arrive elsewhere in the app. The pending wait is a
 * static TaskCompletionSource shared by all instances: InvokeAsync creates it, and the static
 * ProcessResponse completes it with the callback URL. A three-minute timeout linked to the
 * caller's token turns an unanswered login into a UserCancel result. Only one login can be
 * pending; starting a new one cancels the previous wait.
 */
using IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Services;

public class SystemBrowser : IBrowser
{
    #region Fields

    /// <summary>
    /// Static so that ProcessResponse, which has no instance, can reach the pending login.
    /// </summary>
    static TaskCompletionSource<BrowserResult> inFlightRequest;
    private readonly ILogger<SystemBrowser> _logger;

    #endregion Fields

    #region Constructors

    public SystemBrowser(ILogger<SystemBrowser> logger)
    {
        _logger = logger;
    }

    #endregion Constructors

    #region IBrowser Members

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken)
    {
        // A second login cancels the first; that earlier await then throws and returns the
        // "canceled via token" result.
        inFlightRequest?.TrySetCanceled();
        inFlightRequest = new TaskCompletionSource<BrowserResult>();

        var ps = new ProcessStartInfo(options.StartUrl)
        {
            UseShellExecute = true
        };
        // UseShellExecute opens the URL with the system's default browser rather than starting it
        // as an executable.
        Process.Start(ps);
        _logger.LogInformation("Login request sent to URL: " + options.StartUrl);

        // Linking keeps the caller's cancellation and adds the timeout, so either one ends the
        // wait.
        var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        try
        {
            timeoutCts.CancelAfter(TimeSpan.FromMinutes(3)); // Ensure 3-minute timeout

            try
            {
                using (timeoutCts.Token.Register(() =>
                {
                    // The null and completion checks skip the callback when ProcessResponse has
                    // already delivered a result.
                    if (inFlightRequest != null && !inFlightRequest.Task.IsCompleted)
                    {
                        inFlightRequest.TrySetResult(new BrowserResult
                        {
                            ResultType = BrowserResultType.UserCancel,
                            Error = "Login canceled or timed out."
                        });
                    }
                }))
                {
                    // Wait for the response
                    return await inFlightRequest.Task;
                }
            }
            catch (OperationCanceledException)
            {
                // Reached when the pending task was itself canceled, for example by a newer
                // InvokeAsync.
                return new BrowserResult
                {
                    ResultType = BrowserResultType.UserCancel,
                    Error = "Login canceled via token."
                };
            }
        }
        finally
        {
            timeoutCts?.Dispose();
        }
    }

    /// <summary>
    /// Must be called with the redirect URI that carries the authorization response; without a
    /// pending login the result is discarded.
    /// </summary>
    public static void ProcessResponse(Uri responseData)
    {
        var result = new BrowserResult
        {
            Response = responseData.OriginalString,
            ResultType = BrowserResultType.Success,
        };
        inFlightRequest?.TrySetResult(result);
        // Clearing the field lets a timeout callback that fires later see no pending request.
        inFlightRequest = null;
    }
    #endregion IBrowser Members
}
