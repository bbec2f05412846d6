/*
 * Returns the locally stored virtual files of a parent share together with those of its subshares,
 * in one repository call keyed by the parent share's ID. The result is logged with its count and
 * returned as given, and exceptions are logged and rethrown. No validator is declared, so ShareId
 * reaches the repository unchanged, even when it is empty.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Files;

public class GetLocalVirtualFilesFromSharesAndSubsharesQuery : IRequest<IEnumerable<VirtualFile>>
{
    public string ShareId { get; set; }
}

public class GetLocalVirtualFilesFromSharesAndSubsharesQueryHandler : IRequestHandler<GetLocalVirtualFilesFromSharesAndSubsharesQuery, IEnumerable<VirtualFile>>
{
    private readonly IVirtualFileRepository _virtualFileRepository;
    private readonly ILogger<GetLocalVirtualFilesFromSharesAndSubsharesQueryHandler> _logger;

    public GetLocalVirtualFilesFromSharesAndSubsharesQueryHandler(IVirtualFileRepository virtualFileRepository, ILogger<GetLocalVirtualFilesFromSharesAndSubsharesQueryHandler> logger)
    {
        _virtualFileRepository = virtualFileRepository;
        _logger = logger;
    }

    public async Task<IEnumerable<VirtualFile>> Handle(GetLocalVirtualFilesFromSharesAndSubsharesQuery request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("Handling GetLocalVirtualFilesFromSharesAndSubsharesQuery to retrieve virtual files.");
            var virtualFiles = await _virtualFileRepository.GetVirtualFilesFromSubSharesAndShareByParentShareId(request.ShareId);
            // Count() enumerates the result once before it is returned. A null result throws here
            // and is logged and rethrown below.
            _logger.LogInformation($"Successfully retrieved {virtualFiles.Count()} virtualFiles.");

            return virtualFiles;
        }
        catch (Exception ex)
        {
            _logger.LogError("Error occurred while handling GetLocalVirtualFilesFromSharesAndSubsharesQuery. Exception: " + ex.Message);
            throw;
        }
    }
}
