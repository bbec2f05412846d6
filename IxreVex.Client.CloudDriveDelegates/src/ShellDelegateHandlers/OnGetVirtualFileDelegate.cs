/*
 * Looks up the local virtual file record for a path, falling back to a second path when the first
 * finds nothing. Exceptions are logged and turned into null, so callers get either a record or
 * null.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Data.Entities;
using System;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.ShellDelegateHandlers;

public class OnGetVirtualFileDelegate: IOnGetVirtualFileDelegate
{
    private readonly ILogger<OnGetVirtualFileDelegate> _logger;
    private readonly IMediator _mediator;

    public OnGetVirtualFileDelegate(
        IMediator mediator,
        ILogger<OnGetVirtualFileDelegate> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    /// <summary>
    /// oldRelativeFilePath defaults to empty, which turns the fallback off. For example, with
    /// ("Docs/b.txt", "Docs/a.txt") and no record stored at Docs/b.txt, the record at Docs/a.txt is
    /// returned.
    /// </summary>
    public async Task<VirtualFile?> HandleGetVirtualFileDelegate(string relativeFilePath, string oldRelativeFilePath = "")
    {
        try
        {
            var virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery()
            {
                Path = relativeFilePath
            });

            // The second query runs only when the first returns null and an old path was supplied.
            // A record found at the new path always takes precedence.
            if (virtualFile == null && !string.IsNullOrEmpty(oldRelativeFilePath))
            {
                virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery()
                {
                    Path = oldRelativeFilePath
                });
            }

            return virtualFile;
        }
        catch (Exception e)
        {
            // The log names only the new path, even when the old path was also queried.
            _logger.LogError("Virtual file not found for path - " + relativeFilePath, e.Message);
            return null;
        }
    }
}
