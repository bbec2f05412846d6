/*
 * Reports whether file messages are disabled by reading the current flag from the service.
 */
using MediatR;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.FileMessages;

public class GetFileMessagesDisabledQuery : IRequest<bool>
{
}

public class GetFileMessagesDisabledQueryHandler : IRequestHandler<GetFileMessagesDisabledQuery, bool>
{
    private readonly IFileMessagesDisabledHandleService _fileMessagesDisabledService;

    public GetFileMessagesDisabledQueryHandler(IFileMessagesDisabledHandleService _fileMessagesDisabledService)
    {
        this._fileMessagesDisabledService = _fileMessagesDisabledService;
    }

    /// <summary>
    /// Completes synchronously: the flag is read at call time and wrapped in an already finished
    /// task, with no logging or error handling.
    /// </summary>
    public Task<bool> Handle(GetFileMessagesDisabledQuery request, CancellationToken cancellationToken)
    {
        return Task.FromResult(_fileMessagesDisabledService.FileMessagesDisabled);
    }
}
