/*
 * Permanently deletes all command requests tied to one local virtual file id. A FluentValidation
 * validator requires the id to be non-empty. The handler logs the attempt, calls the repository
 * and logs any exception instead of rethrowing it.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests;

public class DeleteCommandRequestByLocalVirtualFileIdCommand : IRequest
{
    public string LocalVirtualFileId { get; set; }
}

public class DeleteCommandRequestByLocalVirtualFileIdCommandValidator : AbstractValidator<DeleteCommandRequestByLocalVirtualFileIdCommand>
{
    public DeleteCommandRequestByLocalVirtualFileIdCommandValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only strings.
        RuleFor(x => x.LocalVirtualFileId).NotEmpty();
    }
}

public class DeleteCommandRequestByLocalVirtualFileIdCommandHandler : IRequestHandler<DeleteCommandRequestByLocalVirtualFileIdCommand>
{
    private readonly ICommandRequestRepository _commandRequestRepository;
    private readonly ILogger<DeleteCommandRequestByLocalVirtualFileIdCommandHandler> _logger;

    public DeleteCommandRequestByLocalVirtualFileIdCommandHandler(ICommandRequestRepository commandRequestRepository, ILogger<DeleteCommandRequestByLocalVirtualFileIdCommandHandler> logger)
    {
        _commandRequestRepository = commandRequestRepository;
        _logger = logger;
    }

    /// <summary>
    /// The attempt is logged before the try block, so it appears even when the deletion then fails.
    /// </summary>
    public async Task Handle(DeleteCommandRequestByLocalVirtualFileIdCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("DeleteCommandRequestByLocalVirtualFileIdCommandHandler: Attempting to delete comand requeste with local virtual file ID '" + request.LocalVirtualFileId + "' permanently.");
        try
        {
            // Exceptions are caught here, so callers get a completed task even when nothing was
            // deleted.
            await _commandRequestRepository.DeleteCommandRequestsByLocalVirtualFileId(request.LocalVirtualFileId);
        }
        catch (Exception ex)
        {
            _logger.LogError("DeleteCommandRequestByLocalVirtualFileIdCommandHandler: Exception occurred while deleting commandRequests with local virtual file id '" + request.LocalVirtualFileId + "'. " + ex.Message);
        }
    }
}
