/*
 * Looks up the share that a shared virtual file id belongs to, through the share repository.
 * Successes and failures are both logged with the id, and exceptions are rethrown unchanged.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Shares
{
    public class GetShareBySharedVirtualFileIdQuery : IRequest<Share>
    {
        /// <summary>
        /// Holds a shared virtual file's id, not a share's id. The repository resolves it to the
        /// owning share.
        /// </summary>
        public string Id { get; set; }
    }
    public class GetShareBySharedVirtualFileIdQueryValidator : AbstractValidator<GetLocalShareByIdQuery>
    {
        public GetShareBySharedVirtualFileIdQueryValidator()
        {
            // NotEmpty fails for a null, empty or whitespace-only Id.
            RuleFor(x => x.Id).NotEmpty();
        }
    }

    public class GetShareBySharedVirtualFileIdQueryHandler : IRequestHandler<GetShareBySharedVirtualFileIdQuery, Share>
    {
        private readonly IShareRepository _shareRepository;
        private readonly ILogger<GetShareBySharedVirtualFileIdQueryHandler> _logger;
        public GetShareBySharedVirtualFileIdQueryHandler(IShareRepository shareRepository, ILogger<GetShareBySharedVirtualFileIdQueryHandler> logger)
        {
            _shareRepository = shareRepository;
            _logger = logger;
        }
        public async Task<Share> Handle(GetShareBySharedVirtualFileIdQuery request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation($"Handling GetShareBySharedVirtualFileIdQuery for Id: {request.Id}");

                var share = await _shareRepository.GetShareBySharedVirtualFileId(request.Id);

                // This line is written whatever the repository returns, including null when no
                // share matches.
                _logger.LogInformation($"Successfully retrieved Share with Id: {request.Id}");

                return share;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error occurred while handling GetShareBySharedVirtualFileIdQuery for Id: {request.Id}. Exception: {ex.Message}");
                // Logs the id and the message, then rethrows with the original stack trace, so the
                // caller sees the failure.
                throw;
            }
        }
    }
}
