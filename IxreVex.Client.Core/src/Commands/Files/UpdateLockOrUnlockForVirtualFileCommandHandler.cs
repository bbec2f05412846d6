/*
 * Changes only the lock state of a virtual file. Of the supplied VirtualFile it reads just Id and
 * IsLocked and passes them to LockOrUnlockVirtualFile, so other fields on the entity are not
 * written. Handle returns true when the repository reports success, and false when it reports
 * failure or throws; exceptions are logged by message and swallowed.
 */
using MediatR;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using Microsoft.Extensions.Logging;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UpdateLockOrUnlockForVirtualFileCommandHandler : IRequestHandler<UpdateLockOrUnlockForVirtualFileCommand, bool>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        /// <summary>
        /// The logger is typed on the command class, so these log entries are categorised under the
        /// command's name rather than this handler's.
        /// </summary>
        private readonly ILogger<UpdateLockOrUnlockForVirtualFileCommand> _logger;

        public UpdateLockOrUnlockForVirtualFileCommandHandler(
            IVirtualFileRepository virtualFileRepository,
            ILogger<UpdateLockOrUnlockForVirtualFileCommand> logger)
        {
            _virtualFileRepository = virtualFileRepository ?? throw new ArgumentNullException(nameof(virtualFileRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> Handle(UpdateLockOrUnlockForVirtualFileCommand request, CancellationToken cancellationToken)
        {
            // A null VirtualFile throws here, outside the try, rather than returning false.
            _logger.LogInformation($"Attempting to update IsLocked for VirtualFile with Id '{request.VirtualFile.Id}'.");
            try
            {
               
                var updated = await _virtualFileRepository.LockOrUnlockVirtualFile(request.VirtualFile.Id, request.VirtualFile.IsLocked);
                if (!updated)
                {
                    _logger.LogWarning($"Failed to update IsLocked for VirtualFile with Id '{request.VirtualFile.Id}'.");
                    return false;
                }

                _logger.LogInformation($"Successfully updated IsLocked for VirtualFile with Id '{request.VirtualFile.Id}'.");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception occurred while updating IsLocked for  VirtualFile {ex.Message}");
                return false;
            }

        }
    }

   
}
