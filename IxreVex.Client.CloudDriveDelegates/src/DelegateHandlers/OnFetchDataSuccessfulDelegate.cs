/*
 * Records the end of a successful download. It loads the virtual file by id and publishes a
 * disk-usage update for its share. That update uses the local file's current length as both file
 * size and size on disk. It then marks the download session event for fullPath as Complete. The
 * file at fullPath must exist, since FileInfo.Length throws FileNotFoundException otherwise.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using System.IO;
using System.Threading.Tasks;
using VirtualFile = IxreVex.Client.Data.Entities.VirtualFile;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnFetchDataSuccessfulDelegate : IOnFetchDataSuccessfulDelegate
{
    #region Fields

    private readonly IMediator _mediator;
    private readonly ILogger<OnFetchDataSuccessfulDelegate> _logger;

    #endregion

    #region Constructor

    public OnFetchDataSuccessfulDelegate(IMediator mediator, ILogger<OnFetchDataSuccessfulDelegate> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    #endregion

    #region Public Methods

    public async Task HandleFetchSucessfulData(string virtualFileId, string filePath, long offset, int length, string fullPath)
    {
        _logger.LogInformation($"Sucessful fetch data for FileId: {virtualFileId}");

        // No null check follows, so an id with no local record makes the ShareId access below
        // throw NullReferenceException.
        var virtualFile = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFileId });
        var fileInfo = new FileInfo(fullPath);
        await _mediator.Publish(new ShareDiskUsageUpdatedNotification
        {
            ShareId = virtualFile.ShareId,
            FileSize = fileInfo.Length,
            SizeOnDisk = fileInfo.Length
        });
        // The Complete status is written only after the usage notification has been published.
        await _mediator.Send(new UpdateLocalSessionEventCommand()
        {
            ActionType = ActionType.Download,
            ActionStatus = ActionStatus.Complete,
            FullPath = fullPath
        });
    }
    #endregion

    #region Private Methods

    #endregion
}
