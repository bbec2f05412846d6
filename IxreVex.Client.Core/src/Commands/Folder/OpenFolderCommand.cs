/*
 * Opens a folder in the system shell when given the path of an existing directory. The handler
 * appends a backslash, checks that the directory exists, and starts a shell process with the open
 * verb. A missing folder only produces a warning, and any exception is logged rather than thrown,
 * so the request returns nothing either way.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using System.Diagnostics;

namespace IxreVex.Client.Core.Controls.Commands.Folder;

public class OpenFolderCommand : IRequest
{
    public string FolderPath { get; set; }
}

public class OpenFolderCommandHandler : IRequestHandler<OpenFolderCommand>
{
    private readonly IFileCacheService _fileCacheService;
    private readonly ILogger<OpenFolderCommandHandler> _logger;

    public OpenFolderCommandHandler(IFileCacheService fileCacheService, ILogger<OpenFolderCommandHandler> logger)
    {
        _fileCacheService = fileCacheService;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task Handle(OpenFolderCommand request, CancellationToken cancellationToken)
    {
        try
        {
            if (!string.IsNullOrEmpty(request.FolderPath))
            {
                // For example, "C:\Data" becomes "C:\Data\"; Directory.Exists accepts the trailing
                // separator.
                var folderPath = request.FolderPath + "\\";
                _logger.LogInformation($"Opening folder: {folderPath}");

                if (Directory.Exists(folderPath))
                {
                    // UseShellExecute makes the shell resolve the directory path to its default
                    // handler instead of trying to run it as an executable.
                    var psi = new ProcessStartInfo
                    {
                        FileName = folderPath,
                        UseShellExecute = true,
                        Verb = "open"
                    };
                    Process.Start(psi);
                }
                else
                {
                    _logger.LogWarning("OpenFolderCommandHandler: Folder does not exist '" + folderPath + "'");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("OpenFolderCommandHandler: Exception occurred while opening folder '" + request.FolderPath + "'. " + ex.Message);
        }
    }
}
