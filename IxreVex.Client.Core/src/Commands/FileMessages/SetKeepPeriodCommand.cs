/*
 * Stores a new keep period, given as a string, through the keep period service and reports success
 * as a bool.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.FileMessages;

public class SetKeepPeriodCommand : IRequest<bool>
{
    public SetKeepPeriodCommand(string keepPeriodAsString)
    {
        KeepPeriodAsString = keepPeriodAsString;
    }

    public string KeepPeriodAsString { get; set; }
}

public class SetKeepPeriodCommandHandler : IRequestHandler<SetKeepPeriodCommand, bool>
{
    private readonly IKeepPeriodHandleService _keepPeriodService;
    private readonly ILogger<SetKeepPeriodCommandHandler> _logger;

    public SetKeepPeriodCommandHandler(IKeepPeriodHandleService keepPeriodService, ILogger<SetKeepPeriodCommandHandler> logger)
    {
        _keepPeriodService = keepPeriodService;
        // The logger is required, and a null logger throws at construction.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<bool> Handle(SetKeepPeriodCommand request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("Setting keep period: " + request.KeepPeriodAsString);
            // The string goes to the service without parsing, so any format check or parse failure
            // happens there and surfaces as an exception caught below.
            await _keepPeriodService.SetKeepPeriodAsync(request.KeepPeriodAsString);
            return true;
        }
        catch (Exception ex)
        {
            // The failed value is included in the error log to show which input caused the
            // failure.
            _logger.LogError("SetKeepPeriodCommandHandler: Exception occurred while setting keep period '" + request.KeepPeriodAsString + "'. " + ex.Message);
            return false;
        }
    }
}
