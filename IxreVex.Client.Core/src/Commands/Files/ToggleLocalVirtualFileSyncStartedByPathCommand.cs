/*
 * Finds a local virtual file by its path and flips its SyncStarted flag through the repository.
 * The handler returns the repository's result. It returns false when no file matches the path or
 * when the lookup or toggle throws.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Domain.Interfaces;
using System.IO;
namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class ToggleLocalVirtualFileSyncStartedByPathCommand : IRequest<bool>
    {
        public string Path { get; set; }
    }

    public class ToggleLocalVirtualFileSyncStartedByPathCommandHandler : IRequestHandler<ToggleLocalVirtualFileSyncStartedByPathCommand, bool>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<ToggleLocalVirtualFileSyncStartedByPathCommandHandler> _logger;

        public ToggleLocalVirtualFileSyncStartedByPathCommandHandler(IVirtualFileRepository virtualFileRepository, ILogger<ToggleLocalVirtualFileSyncStartedByPathCommandHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository;
            _logger = logger;
        }
        public async Task<bool> Handle(ToggleLocalVirtualFileSyncStartedByPathCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var virtualFile = await _virtualFileRepository.GetVirtualFileByPath(request.Path);

                if (virtualFile is not null)
                {
                    // The toggle is keyed by the found record's Id, not by the path, so the record
                    // must exist first.
                    return await _virtualFileRepository.ToggleSyncStarted(virtualFile.Id);
                }

                // An unknown path is not logged; it simply returns false.
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to Toggle SyncStarted for virtual file - " + request.Path, ex.Message);
                return false;
            }
        }
    }
}
