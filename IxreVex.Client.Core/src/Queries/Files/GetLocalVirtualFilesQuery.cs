/*
 * Lists the locally stored virtual files whose parent has the given ID by passing ParentId
 * straight to the repository. The validator declares ParentId as required. The repository's result
 * is returned unchanged, and any exception is logged with the parent ID and rethrown to the
 * caller.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Files
{
    public class GetLocalVirtualFilesQuery : IRequest<IEnumerable<VirtualFile>>
    {
        public string ParentId { get; set; }
    }

    public class GetLocalVirtualFilesQueryValidator : AbstractValidator<GetLocalVirtualFilesQuery>
    {
        public GetLocalVirtualFilesQueryValidator()
        {
            RuleFor(x => x.ParentId).NotEmpty();
        }
    }

    public class GetLocalVirtualFilesQueryHandler : IRequestHandler<GetLocalVirtualFilesQuery, IEnumerable<VirtualFile>>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<GetLocalVirtualFilesQueryHandler> _logger;

        public GetLocalVirtualFilesQueryHandler(IVirtualFileRepository virtualFileRepository, ILogger<GetLocalVirtualFilesQueryHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository;
            _logger = logger;
        }

        public async Task<IEnumerable<VirtualFile>> Handle(GetLocalVirtualFilesQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Handling GetLocalVirtualFilesQuery for ParentId: " + request.ParentId);

            try
            {
                var virtualFiles = await _virtualFileRepository.GetVirtualFilesByParentId(request.ParentId);
                // The success log has no count, so an empty result looks the same in the log as a
                // full one.
                _logger.LogInformation("Successfully retrieved VirtualFiles for ParentId: " + request.ParentId);
                return virtualFiles;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, so the stack trace is available only from
                // the rethrown exception.
                _logger.LogError("Error occurred while retrieving VirtualFiles for ParentId: " + request.ParentId + ". Exception: " + ex.Message);
                throw;
            }
        }
    }
}
