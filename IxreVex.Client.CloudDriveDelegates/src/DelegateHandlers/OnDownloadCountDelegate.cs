/*
 * Records a download count for a full path by sending UspertLocalSessionEventDownloadCountCommand,
 * with the count carried as the event's custom message.
 */
using MediatR;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnDownloadCountDelegate : IOnDownloadCountDelegate
{
    private readonly IMediator _mediator;

    public OnDownloadCountDelegate(IMediator mediator)
    {
        _mediator = mediator;
    }

    public async Task SendInformationForDownloadCount(string fullPath, int totalNumber)
    {
        // The count is stored as text: 12 becomes "12".
        await _mediator.Send(new UspertLocalSessionEventDownloadCountCommand
        {
            CustomMessage = totalNumber.ToString(),
            FullPath = fullPath
        });
    }
}
