/*
 * Defines a MediatR query that asks whether a directory holds a locked item anywhere below it for
 * a given user. A FluentValidation rule requires the directory id, and a handler passes both ids
 * to the virtual file repository. The handler logs before and after that call, and it logs and
 * rethrows any failure.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Files
{
    public class CheckIsDirectoryHasLockedDescendantQuery : IRequest<bool>
    {
        public string ParentId { get; set; }
        public string UserId { get; set; }
    }

    public class CheckIsDirectoryHasLockedDescendantQueryValidator : AbstractValidator<CheckIsDirectoryHasLockedDescendantQuery>
    {
        public CheckIsDirectoryHasLockedDescendantQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only ids. UserId has no rule here.
            RuleFor(x => x.ParentId).NotEmpty();
        }
    }

    public class CheckIsDirectoryHasLockedDescendantQueryHandler : IRequestHandler<CheckIsDirectoryHasLockedDescendantQuery, bool>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<CheckIsDirectoryHasLockedDescendantQueryHandler> _logger;

        public CheckIsDirectoryHasLockedDescendantQueryHandler(
            IVirtualFileRepository virtualFileRepository,
            ILogger<CheckIsDirectoryHasLockedDescendantQueryHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository;
            _logger = logger;
        }

        /// <summary>
        /// The answer comes entirely from HasLockedDescendant. The bare throw keeps the original
        /// stack trace after the error message is logged.
        /// </summary>
        public async Task<bool> Handle(CheckIsDirectoryHasLockedDescendantQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Handling GetLocalVirtualFilesQuery for ParentId: " + request.ParentId);
            try
            {
                var result = await _virtualFileRepository.HasLockedDescendant(request.ParentId, request.UserId, cancellationToken);
                _logger.LogInformation("Successfully check is directory has locked descendants for ParentId: " + request.ParentId);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while checkig  is directory has locked descendants for ParentId:" + request.ParentId + ". Exception: " + ex.Message);
                throw;
            }
        }
    }
}
