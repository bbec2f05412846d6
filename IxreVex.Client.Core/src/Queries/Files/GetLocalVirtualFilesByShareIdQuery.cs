/*
 * Returns the locally stored virtual files of one share, as given by the repository, and logs how
 * many were found. No validator is declared here, so ShareId reaches the repository as supplied.
 * The logger is typed with the local shares query handler, so its entries appear under that
 * category and not under this handler's name.
 */
using MediatR;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Core.Controls.Queries.Shares;

namespace IxreVex.Client.Core.Controls.Queries.Files;

public class GetLocalVirtualFilesByShareIdQuery : IRequest<IEnumerable<VirtualFile>>
{
    public string ShareId { get; set; }
}

public class GetLocalVirtualFilesByShareIdQueryHandler : IRequestHandler<GetLocalVirtualFilesByShareIdQuery, IEnumerable<VirtualFile>>
{
    private readonly IVirtualFileRepository _virtualFileRepository;
    private readonly ILogger<GetLocalSharesQueryHandler> _logger;

    public GetLocalVirtualFilesByShareIdQueryHandler(
        IVirtualFileRepository virtualFileRepository,
        ILogger<GetLocalSharesQueryHandler> logger)
    {
        _virtualFileRepository = virtualFileRepository;
        _logger = logger;
    }

    public async Task<IEnumerable<VirtualFile>> Handle(GetLocalVirtualFilesByShareIdQuery request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("Handling GetLocalVirtualFilesByShareIdQuery to retrieve virtual files.");
            var virtualFiles = await _virtualFileRepository.GetVirtualFilesByShareId(request.ShareId);
            // Count() walks the whole result. A deferred sequence is run here and again when the
            // caller enumerates it, and a null result throws into the catch below.
            _logger.LogInformation($"Successfully retrieved {virtualFiles.Count()} virtualFiles.");

            return virtualFiles;
        }
        catch (Exception ex)
        {
            _logger.LogError("Error occurred while handling GetLocalVirtualFilesByShareIdQuery. Exception: " + ex.Message);
            throw;
        }
    }
}
