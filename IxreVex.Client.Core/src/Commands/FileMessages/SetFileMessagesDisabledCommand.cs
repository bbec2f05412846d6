/*
 * Turns the file messages setting on or off by passing the requested flag to the service and
 * reporting success as a bool. Both the attempt and the outcome are logged. Any exception is
 * logged and turned into false rather than rethrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.FileMessages;

public class SetFileMessagesDisabledCommand : IRequest<bool>
{
    public SetFileMessagesDisabledCommand(bool fileMessagesDisabled)
    {
        FileMessagesDisabled = fileMessagesDisabled;
    }

    public bool FileMessagesDisabled { get; set; }
}

public class SetFileMessagesDisabledCommandHandler : IRequestHandler<SetFileMessagesDisabledCommand, bool>
{
    private readonly IFileMessagesDisabledHandleService _fileMessagesDisabledService;
    private readonly ILogger<SetFileMessagesDisabledCommandHandler> _logger;

    public SetFileMessagesDisabledCommandHandler(IFileMessagesDisabledHandleService fileMessagesDisabledService, ILogger<SetFileMessagesDisabledCommandHandler> logger)
    {
        _fileMessagesDisabledService = fileMessagesDisabledService;
        _logger = logger;
    }

    public async Task<bool> Handle(SetFileMessagesDisabledCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation($"SetFileMessagesDisabledCommandHandler: Attempting to set file messages disabled to '{request.FileMessagesDisabled}'");

        try
        {
            // The success log and the true result follow only if the asynchronous set completes
            // without throwing.
            await _fileMessagesDisabledService.SetFileMessagesDisabledAsync(request.FileMessagesDisabled);
            _logger.LogInformation($"SetFileMessagesDisabledCommandHandler: Successfully set file messages disabled to '{request.FileMessagesDisabled}'");
            return true;
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, not its stack trace.
            _logger.LogError("SetFileMessagesDisabledCommandHandler: Failed to set file messages disabled. " + ex.Message);
            return false;
        }
    }
}
