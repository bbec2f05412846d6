/*
 * Looks up a locally stored virtual file by an ID that may be either its own ID or its local
 * virtual file ID. The repository is first asked by ID, with false as the second argument. Only if
 * that gives null is it asked by local virtual file ID. The result is returned even if it is still
 * null. The validator declares Id as required, and repository exceptions are logged and rethrown.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Files
{
    public class GetLocalVirtualFileByIdQuery : IRequest<VirtualFile>
    {
        public string Id { get; set; }
    }

    public class GetLocalVirtualFileByIdQueryValidator : AbstractValidator<GetLocalVirtualFileByIdQuery>
    {
        public GetLocalVirtualFileByIdQueryValidator()
        {
            RuleFor(x => x.Id).NotEmpty();
        }
    }

    public class GetLocalVirtualFileByIdQueryHandler : IRequestHandler<GetLocalVirtualFileByIdQuery, VirtualFile>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<GetLocalVirtualFileByIdQueryHandler> _logger;

        public GetLocalVirtualFileByIdQueryHandler(IVirtualFileRepository virtualFileRepository, ILogger<GetLocalVirtualFileByIdQueryHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository;
            _logger = logger;
        }
        public async Task<VirtualFile> Handle(GetLocalVirtualFileByIdQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Handling GetLocalVirtualFileByIdQuery for Id: " + request.Id);

            try
            {
                VirtualFile virtualFile = await _virtualFileRepository.GetVirtualFileById(request.Id, false);
                if (virtualFile == null)
                {
                    // Example: an ID known only as a local virtual file ID misses the first lookup
                    // and is found here.
                    virtualFile = await _virtualFileRepository.GetVirtualFileByLocalVirtualFileId(request.Id);
                }
                // This is logged as success even when both lookups returned null.
                _logger.LogInformation("Successfully retrieved VirtualFile for Id: " + request.Id);
                return virtualFile;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while retrieving VirtualFile for Id: " + request.Id + ". Exception: " + ex.Message);
                throw;
            }
        }
    }
}
