/*
 * Answers whether the local record for a path is locked. It looks up the virtual file by path and
 * returns its IsLocked value, or false when no record exists.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Core.Controls.Queries.Files;
using System;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.ShellDelegateHandlers;

public class OnGetIsVirtualFileLockedDelegate: IOnGetIsVirtualFileLockedDelegate
{
    private readonly ILogger<OnGetIsVirtualFileLockedDelegate> _logger;
    private readonly IMediator _mediator;


    public OnGetIsVirtualFileLockedDelegate(
        IMediator mediator,
        ILogger<OnGetIsVirtualFileLockedDelegate> logger,
        IMapper mapper)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<bool> HandleIOnGetIsVirtualFileLockedDelegate(string relativeFilePath)
    {
        _logger.LogInformation("Get virtual file by path: " + relativeFilePath);

        var virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery
        {
            Path = relativeFilePath
        });

        // A missing record returns false, the same answer as an unlocked file, so callers cannot
        // tell an unknown path from an unlocked one.
        if (virtualFile == null)
        {
            return false;
        }

        return virtualFile?.IsLocked ?? false;
    }
}
