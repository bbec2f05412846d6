/*
 * Updates local share records from a set of share DTOs. AutoMapper turns the DTOs into Share
 * entities, and the repository's UpdateShares stores them. Failures are logged and then rethrown
 * to the caller.
 */
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;

namespace IxreVex.Client.Core.Controls.Commands.Shares;

public class UpdateLocalSharesCommand : IRequest
{
    public IEnumerable<ShareDto> Shares { get; set; }
}

public class UpdateLocalSharesCommandHandler : IRequestHandler<UpdateLocalSharesCommand>
{
    private readonly IShareRepository _shareRepository;
    private readonly IMapper _mapper;
    private readonly ILogger<UpdateLocalSharesCommandHandler> _logger;

    public UpdateLocalSharesCommandHandler(IShareRepository shareRepository, IMapper mapper, ILogger<UpdateLocalSharesCommandHandler> logger)
    {
        _shareRepository = shareRepository;
        _mapper = mapper;
        _logger = logger;
    }

    public async Task Handle(UpdateLocalSharesCommand request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("UpdateLocalSharesCommandHandler: Processing update for local shares.");

            // Mapping runs before any repository call, so a mapping error stops the update before
            // anything is written.
            var records = _mapper.Map<List<Share>>(request.Shares);
            await _shareRepository.UpdateShares(records);

            _logger.LogInformation("UpdateLocalSharesCommandHandler: Successfully updated local shares.");
        }
        catch (Exception ex)
        {
            _logger.LogError($"UpdateLocalSharesCommandHandler: Exception occurred while updating local shares. {ex.Message}");
            // Rethrowing lets the MediatR caller see the failure after it has been logged here.
            throw;
        }
    }
}
