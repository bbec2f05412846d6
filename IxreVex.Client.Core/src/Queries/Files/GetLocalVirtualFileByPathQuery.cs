/*
 * Fetches the locally stored virtual file at a given path from the repository, and the validator
 * declares Path as required. Unlike the ID lookup, a repository exception is logged and turned
 * into a null result instead of being rethrown. A caller therefore cannot tell a failed lookup
 * from a null that the repository itself returns.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Files
{
    public class GetLocalVirtualFileByPathQuery : IRequest<VirtualFile>
    {
        public string Path { get; set; }
    }

    public class GetLocalVirtualFileByPathQueryValidator : AbstractValidator<GetLocalVirtualFileByPathQuery>
    {
        public GetLocalVirtualFileByPathQueryValidator()
        {
            RuleFor(x => x.Path).NotEmpty();
        }
    }

    public class GetLocalVirtualFileByPathQueryHandler : IRequestHandler<GetLocalVirtualFileByPathQuery, VirtualFile>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<GetLocalVirtualFileByPathQueryHandler> _logger;

        public GetLocalVirtualFileByPathQueryHandler(IVirtualFileRepository virtualFileRepository, ILogger<GetLocalVirtualFileByPathQueryHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository;
            _logger = logger;
        }
        public async Task<VirtualFile> Handle(GetLocalVirtualFileByPathQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Handling GetLocalVirtualFileByPathQuery for Path: " + request.Path);

            try
            {
                // The path is passed to the repository exactly as given, so any normalising or
                // case handling depends on the repository.
                VirtualFile virtualFile = await _virtualFileRepository.GetVirtualFileByPath(request.Path);
                _logger.LogInformation("Successfully retrieved VirtualFile for Path: " + request.Path);
                return virtualFile;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while retrieving VirtualFile for Path: " + request.Path + ". Exception: " + ex.Message);
                // The exception does not reach the caller, so callers must check the result for
                // null.
                return null;
            }
        }
    }
}
