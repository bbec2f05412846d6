/*
 * Returns the keep period as the string the service exposes, logging both the request and the
 * value read.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.FileMessages;

public class GetKeepPeriodQuery : IRequest<string>
{
}

public class GetKeepPeriodQueryHandler : IRequestHandler<GetKeepPeriodQuery, string>
{
    private readonly IKeepPeriodHandleService _keepPeriodService;
    private readonly ILogger<GetKeepPeriodQueryHandler> _logger;

    public GetKeepPeriodQueryHandler(IKeepPeriodHandleService _keepPeriodService, ILogger<GetKeepPeriodQueryHandler> _logger)
    {
        this._keepPeriodService = _keepPeriodService;
        this._logger = _logger;
    }

    /// <summary>
    /// Runs synchronously and returns a completed task, and an exception from the property read is
    /// not caught.
    /// </summary>
    public Task<string> Handle(GetKeepPeriodQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Handling GetKeepPeriodQuery");
        // The value is returned as text without parsing, so callers interpret its format.
        var keepPeriod = _keepPeriodService.KeepPeriodAsString;
        _logger.LogInformation("Retrieved KeepPeriod: " + keepPeriod);
        return Task.FromResult(keepPeriod);
    }
}
