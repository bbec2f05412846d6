/*
 * Returns every path the repository lists for one virtual file ID, as a list of strings. The
 * validator declares VirtualFileId as required. The handler passes that ID to GetPaths, returns
 * the list unchanged, and logs and rethrows any exception. Unlike GetVirtualFilePath, this request
 * has no subshare flag, so the repository alone decides which paths are included.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Files
{
    public class GetVirtualFilePathsQuery : IRequest<List<string>>
    {
        public string VirtualFileId { get; set; }
    }

    public class GetVirtualFilePathsQueryValidator : AbstractValidator<GetVirtualFilePathsQuery>
    {
        public GetVirtualFilePathsQueryValidator()
        {
            RuleFor(x => x.VirtualFileId).NotEmpty();
        }
    }

    public class GetVirtualFilePathsQueryHandler : IRequestHandler<GetVirtualFilePathsQuery, List<string>>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<GetVirtualFilePathsQueryHandler> _logger;

        public GetVirtualFilePathsQueryHandler(IVirtualFileRepository virtualFileRepository, ILogger<GetVirtualFilePathsQueryHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository;
            _logger = logger;
        }
        public async Task<List<string>> Handle(GetVirtualFilePathsQuery request, CancellationToken cancellationToken)
        {
            // This opening log line uses the GetVirtualFilePath name, so its entries begin with
            // the same text as that handler's.
            _logger.LogInformation($"Handling GetVirtualFilePath for VirtualFile: {request.VirtualFileId}");

            try
            {
                List<string> drivePath = await _virtualFileRepository.GetPaths(request.VirtualFileId);
                _logger.LogInformation("Successfully retrieved paths for VirtualFile: " + request.VirtualFileId);
                return drivePath;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while retrieving paths for VirtualFile: " + request.VirtualFileId + ". Exception: " + ex.Message);
                throw;
            }
        }
    }
}
