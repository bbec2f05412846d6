/*
 * Persists one VirtualFile through the repository's UpdateVirtualFile and reports the outcome as a
 * bool. It returns true only when the repository returns true, and false when the repository
 * returns false or throws. Every attempt, result and exception is logged, and exceptions stay
 * inside Handle rather than reaching the caller.
 */
using MediatR;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using Microsoft.Extensions.Logging;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
   public class UpdateLocalVirtualFileCommandHandler : IRequestHandler<UpdateLocalVirtualFileCommand, bool>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly IShareRepository _shareRepository;
        private readonly ILogger<UpdateLocalVirtualFileCommandHandler> _logger;

        public UpdateLocalVirtualFileCommandHandler(
            IVirtualFileRepository virtualFileRepository,
            IShareRepository shareRepository,
            ILogger<UpdateLocalVirtualFileCommandHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository ?? throw new ArgumentNullException(nameof(virtualFileRepository));
            _shareRepository = shareRepository ?? throw new ArgumentNullException(nameof(shareRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// request.VirtualFile must be non-null, because it is read for the log line before the try
        /// block; a null value throws to the caller instead of yielding false.
        /// </summary>
        public async Task<bool> Handle(UpdateLocalVirtualFileCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"Attempting to update VirtualFile with Id '{request.VirtualFile.Id}'.");

            try
            {               

                var updated = await _virtualFileRepository.UpdateVirtualFile(request.VirtualFile);
                if (!updated)
                {
                    _logger.LogWarning($"Failed to update VirtualFile with Id '{request.VirtualFile.Id}'.");
                    return false;
                }

                _logger.LogInformation($"Successfully updated VirtualFile with Id '{request.VirtualFile.Id}'.");
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the false result matches that of a
                // refused update, so callers cannot tell the two cases apart.
                _logger.LogError($"Exception occurred while updating VirtualFile {ex.Message}");
                return false;
            }

        }
    }
}
