/*
 * Forwards a lock or unlock journal entry to the server for one share and reports success as a
 * bool. The Dto's ClientJournalEventType chooses only the verb used in the log text. The Dto
 * itself goes to the file cache service unchanged, along with the share's domain. A false result
 * from the service is logged as a warning and any exception as an error; both return false.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class LockOrUnlockFileCommand : IRequest<bool>
    {
        public PutClientJournalDto Dto { get; set; }

        public Share Share { get; set; }
    }

    public class LockOrUnlockFileCommandHandler : IRequestHandler<LockOrUnlockFileCommand, bool>
    {
        private readonly IFileCacheService _fileCacheService;

        private readonly ILogger<LockOrUnlockFileCommandHandler> _logger;

        public LockOrUnlockFileCommandHandler(
            IFileCacheService fileCacheService,
            ILogger<LockOrUnlockFileCommandHandler> logger)
        {
            _fileCacheService = fileCacheService ?? throw new ArgumentNullException(nameof(fileCacheService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> Handle(LockOrUnlockFileCommand request, CancellationToken cancellationToken)
        {
            // Every event type other than LockFile is logged as "Unlock". This runs before the
            // try, so a null Dto or Share throws out of Handle instead of returning false.
            string logString = request.Dto.ClientJournalEventType == Common.Enums.Files.ClientJournalEventType.LockFile ? "Lock" : "Unlock";
            _logger.LogInformation($"LockOrUnlockFileCommandHandler: Attempting to {logString} file for Share '{request.Share.Domain}'.");
            try
            {
                // The domain picks the server endpoint; whether the call locks or unlocks is
                // decided by the Dto, not by logString.
                var result = await _fileCacheService.LockOrUnlockFileAsync(request.Dto, request.Share.Domain);
                if (!result)
                {
                    _logger.LogWarning($"LockOrUnlockFileCommandHandler: Failed to {logString} file for Share '{request.Share.Domain}'.");
                    return false;
                }

                _logger.LogInformation($"LockOrUnlockFileCommandHandler: Successfully {logString} file for Share '{request.Share.Domain}'.");
                return true;
            }
            catch (Exception ex)
            {
                // The message uses the bare verb, for example "occurred Lock file".
                _logger.LogError($"LockOrUnlockFileCommandHandler: Exception occurred {logString} file for Share '{request.Share.Domain}'. {ex.Message}");
                return false;

            }

        }
    }
}
