/*
 * Adds one virtual file record to the local repository as a mediator request answered with a bool.
 * The validator requires the command to carry a VirtualFile, and the handler passes it straight to
 * the repository, logging before and after the call.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.Files;

public class AddLocalVirtualFileCommand : IRequest<bool>
{
    public VirtualFile VirtualFile { get; set; }
}

public class AddLocalVirtualFileCommandValidator : AbstractValidator<AddLocalVirtualFileCommand>
{
    public AddLocalVirtualFileCommandValidator()
    {
        // For this reference property NotEmpty fails when VirtualFile is null.
        RuleFor(x => x.VirtualFile).NotEmpty();
    }
}

public class AddLocalVirtualFileCommandHandler : IRequestHandler<AddLocalVirtualFileCommand, bool>
{
    private readonly IVirtualFileRepository _virtualFileRepository;
    private readonly ILogger<AddLocalVirtualFileCommandHandler> _logger;

    public AddLocalVirtualFileCommandHandler(IVirtualFileRepository virtualFileRepository, ILogger<AddLocalVirtualFileCommandHandler> logger)
    {
        _virtualFileRepository = virtualFileRepository ?? throw new ArgumentNullException(nameof(virtualFileRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Repository exceptions are caught, logged and returned as false. The upload scan relies on
    /// this: it branches on the result and skips the item when it gets false.
    /// </summary>
    public async Task<bool> Handle(AddLocalVirtualFileCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation($"AddLocalVirtualFileCommandHandler: Attempting to add VirtualFile with ID '{request.VirtualFile.Id}'");

        try
        {
            await _virtualFileRepository.AddVirtualFile(request.VirtualFile);
            _logger.LogInformation($"AddLocalVirtualFileCommandHandler: Successfully added VirtualFile with ID '{request.VirtualFile.Id}'");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError($"AddLocalVirtualFileCommandHandler: Failed to add VirtualFile. {ex.Message}");
            return false;
        }
    }
}
