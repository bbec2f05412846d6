/*
 * Reports whether the file at a given path is currently open by asking a placeholder state checker
 * built on that path. An empty path, or any exception while checking, yields false, so "not open"
 * and "could not check" look the same to the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;

namespace IxreVex.Client.Core.Controls.Commands.Files;

public class CheckIsFileOpenCommand : IRequest<bool>
{
    public required string FullPath { get; set; }
}

public class CheckIsFileOpenCommandHandler : IRequestHandler<CheckIsFileOpenCommand, bool>
{
    private readonly ILogger<CheckIsFileOpenCommandHandler> _logger;

    public CheckIsFileOpenCommandHandler(ILogger<CheckIsFileOpenCommandHandler> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<bool> Handle(CheckIsFileOpenCommand request, CancellationToken cancellationToken)
    {
        try
        {
            if (!string.IsNullOrEmpty(request.FullPath))
            {
                // The using declaration disposes the checker as soon as its answer is returned.
                using var stateChecker = new ExtendedPlaceholderState(request.FullPath);
                return stateChecker.IsFileOpened();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("CheckIsFileOpenCommandHandler: Exception occurred while checking is file opened '" + request.FullPath + "'. " + ex.Message);
        }

        return false;
    }
}
