/*
 * Resolves a virtual file's path by passing its ID and the InSubshare flag to the repository's
 * GetPath and returning the string it gives. The request class is named GetVirtualFilePath, while
 * its validator and handler use GetPathInSyncRoot names. The validator declares VirtualFileId as
 * required, and exceptions are logged with the file ID and rethrown.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Files
{
    public class GetVirtualFilePath : IRequest<string>
    {
        public string VirtualFileId { get; set; }
        /// <summary>
        /// This flag goes to the repository unchanged, and the repository decides how it affects
        /// the path.
        /// </summary>
        public bool InSubshare { get; set; }
    }

    public class GetPathInSyncRootQueryValidator : AbstractValidator<GetVirtualFilePath>
    {
        public GetPathInSyncRootQueryValidator()
        {
            RuleFor(x => x.VirtualFileId).NotEmpty();
        }
    }

    public class GetPathInSyncRootQueryHandler : IRequestHandler<GetVirtualFilePath, string>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<GetPathInSyncRootQueryHandler> _logger;

        public GetPathInSyncRootQueryHandler(IVirtualFileRepository virtualFileRepository, ILogger<GetPathInSyncRootQueryHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository;
            _logger = logger;
        }
        public async Task<string> Handle(GetVirtualFilePath request, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"Handling GetVirtualFilePath for VirtualFile: {request.VirtualFileId}");

            try
            {
                string drivePath = await _virtualFileRepository.GetPath(request.VirtualFileId, request.InSubshare);
                _logger.LogInformation("Successfully retrieved path for VirtualFile: " + request.VirtualFileId);
                // The repository's string is returned as is, with no check for null or empty.
                return drivePath;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while retrieving path for VirtualFile: " + request.VirtualFileId + ". Exception: " + ex.Message);
                throw;
            }
        }
    }
}
