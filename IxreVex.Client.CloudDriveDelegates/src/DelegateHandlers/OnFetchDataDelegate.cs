/*
 * Serves a download request for a virtual file. It looks the record up by id and opens an
 * in-progress download session event. It then asks the mediator for the file content, forwarding
 * progress percentages to the caller. If that goes wrong, it closes the event as Failed or
 * Canceled. Cancellation ends in a Canceled event whether it surfaces as
 * OperationCanceledException or as another exception with a cancel message, and the exception is
 * rethrown. This method never writes a Complete status, so success leaves the event in progress.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VirtualFile = IxreVex.Client.Data.Entities.VirtualFile;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnFetchDataDelegate : IOnFetchDataDelegate
{
    #region Fields

    private readonly IMediator _mediator;
    private readonly ILogger<OnFetchDataDelegate> _logger;

    #endregion

    #region Constructor

    public OnFetchDataDelegate(IMediator mediator, ILogger<OnFetchDataDelegate> logger)
    {
        // Both dependencies are required; null for either throws ArgumentNullException naming that
        // parameter.
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    #endregion



    #region Public Methods

    /// <summary>
    /// Returns the response string from GetFileContentQuery on success, or an empty string when the
    /// query reports an error type. Throws FileNotFoundException when no local virtual file matches
    /// virtulaFileId.
    /// </summary>
    public async Task<string> HandleFetchingData(string filePath, long offset, int length, string virtulaFileId, string fullPath, Action<int> progressCallback, CancellationToken cancellationToken = default)
    {
        // Checked before any mediator call, so a request canceled up front leaves no session event
        // behind.
        cancellationToken.ThrowIfCancellationRequested();
        _logger.LogInformation($"Starting data fetch for FileId: {virtulaFileId}");

        // The record supplies ShareId, VersionId and the share's Domain for the content query;
        // this lookup is not given the cancellation token.
        var virtualFile = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtulaFileId });
        if (virtualFile == null)
        {
            throw new FileNotFoundException();
        }

        var fileInfo = new FileInfo(fullPath);
        // The in-progress event is created before the try block, so every outcome below updates an
        // event for the same FullPath.
        await _mediator.Send(new CreateLocalSessionEventCommand()
        {
            ActionType = ActionType.Download,
            ActionStatus = ActionStatus.InProgress,
            FullPath = fullPath
        });
        // Progress percentages reported by the content query are routed through
        // UpdatePercentageHandler to progressCallback, which may be null.
        try
        {
            // Fetch file content using the mediator
            var (response, errorType) = await _mediator
                  .Send(new GetFileContentQuery { ShareId = virtualFile.ShareId, VersionId = virtualFile.VersionId, Domain = virtualFile.Share.Domain, UpdatePercentageHandler = (int percentage) => UpdatePercentageHandler(percentage, progressCallback) }, cancellationToken);
    
            // An error type is recorded as a failed event and an empty path is returned, which the
            // caller treats as no file to serve; no success message is written.
            if (errorType != null)
            {
                await _mediator.Send(new UpdateLocalSessionEventCommand()
                {
                    ActionType = ActionType.Download,
                    ActionStatus = ActionStatus.Failed,
                    FullPath = fullPath
                });
                return string.Empty;
            }

            _logger.LogInformation($"Successfully fetched data for FileId: {virtulaFileId}");
            return response;
        }
        catch (OperationCanceledException ex)
        {
            // A canceled fetch records a Canceled event and publishes zero file size and zero size
            // on disk for the share before rethrowing.
            await _mediator.Send(new UpdateLocalSessionEventCommand()
            {
                ActionType = ActionType.Download,
                ActionStatus = ActionStatus.Canceled,
                FullPath = fullPath
            });
            await _mediator.Publish(new ShareDiskUsageUpdatedNotification
            {
                ShareId = virtualFile.ShareId,
                FileSize = 0,
                SizeOnDisk = 0
            });
            throw;
        }
            catch (Exception ex)
        {

                // Some cancellations arrive as other exception types and are told apart only by
                // message text. For example, "A task was canceled." yields Canceled, while any
                // other message yields Failed. No disk usage notification is sent on this path.
                if (ex.Message.Contains("The operation was canceled") || ex.Message.Contains("A task was canceled."))
                {
                    await _mediator.Send(new UpdateLocalSessionEventCommand()
                    {
                        ActionType = ActionType.Download,
                        ActionStatus = ActionStatus.Canceled,
                        FullPath = fullPath
                    });
                }
            else
                {
                    await _mediator.Send(new UpdateLocalSessionEventCommand()
                    {
                        ActionType = ActionType.Download,
                        ActionStatus = ActionStatus.Failed,
                        FullPath = fullPath
                    });
                }
                
            // The caught exception is rethrown in both cases, after the session event has been
            // updated.
            throw;
        }
    }
     /// <summary>
     /// Forwards a percentage to the callback when one is given; with a null callback, progress
     /// reports do nothing.
     /// </summary>
     private async void UpdatePercentageHandler(int percentage, Action<int> progressCallback = null)
    {
        progressCallback?.Invoke(percentage);
    }
    #endregion

    #region Private Methods

    #endregion
}
