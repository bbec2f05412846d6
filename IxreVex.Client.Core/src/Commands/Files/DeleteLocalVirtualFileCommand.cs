/*
 * Permanently removes one local virtual file record, identified by Id, through the virtual file
 * repository. The request carries only the Id. A FluentValidation rule requires that Id to be
 * non-empty. The handler maps a false repository result to a warning and any exception to an error
 * log, and it returns false in both cases. Callers therefore see a single bool and cannot tell a
 * refused delete from a thrown one. DeleteFileCommandHandler sends this command right after the
 * placeholder is removed.
 */
using AutoMapper;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class DeletePermanentlyLocalVirtualFileCommand : IRequest<bool>
    {
        public string Id { get; set; }
    }

    public class DeleteLocalVirtualFileCommandValidator : AbstractValidator<DeletePermanentlyLocalVirtualFileCommand>
    {
        public DeleteLocalVirtualFileCommandValidator()
        {
          
            // For strings, NotEmpty fails on null, on an empty string and on whitespace only.
            RuleFor(x => x.Id)
                .NotEmpty();
        }
    }

    public class DeleteLocalVirtualFileCommandHandler : IRequestHandler<DeletePermanentlyLocalVirtualFileCommand, bool>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<DeleteLocalVirtualFileCommandHandler> _logger;


        public DeleteLocalVirtualFileCommandHandler(
            IVirtualFileRepository virtualFileRepository,
            ILogger<DeleteLocalVirtualFileCommandHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository ?? throw new ArgumentNullException(nameof(virtualFileRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> Handle(DeletePermanentlyLocalVirtualFileCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"DeleteLocalVirtualFileCommandHandler: Attempting to delete virtual file with ID '{request.Id}' permanently.");

            try
            {
                // Delete the virtual file using the repository
                var result = await _virtualFileRepository.DeletePermanentlyVirtualFileById(request.Id);
                // A false result from the repository is logged as a warning, not an error, which
                // keeps it apart in the log from the exception path below.
                if (!result)
                {
                    _logger.LogWarning($"DeleteLocalVirtualFileCommandHandler: Failed to delete virtual file with ID '{request.Id}'.");
                    return false;
                }

                _logger.LogInformation($"DeleteLocalVirtualFileCommandHandler: Successfully deleted virtual file with ID '{request.Id}'.");
                return true;
            }
            catch (Exception ex)
            {
                // Only ex.Message is written, so the stack trace does not appear in this log
                // entry.
                _logger.LogError($"DeleteLocalVirtualFileCommandHandler: Exception occurred while deleting virtual file with ID '{request.Id}'. {ex.Message}");
                return false;
            }
        }
    }
}
