/*
 * Disconnects the hub client from one domain named by the command. The validator requires a
 * non-empty domain, and the handler passes it straight to the hub client. Any failure is logged
 * and rethrown.
 */
using FluentValidation;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Vanara.Extensions;
using IxreVex.Client.HubClient.Interfaces;
using Microsoft.Extensions.Logging;

namespace IxreVex.Client.Core.Controls.Commands.SignalR;

public class DisconnectFromHubCommand : IRequest
{
    /// <summary>
    /// Passed unchanged to the hub client's Disconnect as the only argument.
    /// </summary>
    public string Domain { get; set; }
}

public class DisconnectFromHubCommandValidator : AbstractValidator<DisconnectFromHubCommand>
{
    public DisconnectFromHubCommandValidator()
    {
        RuleFor(x => x.Domain).NotEmpty();
    }
}


public class DisconnectFromHubCommandHandler : IRequestHandler<DisconnectFromHubCommand>
{
    private readonly IHubClient _signalRService;
    private readonly ILogger<DisconnectFromHubCommandHandler> _logger;
    public DisconnectFromHubCommandHandler(IHubClient signalRService, ILogger<DisconnectFromHubCommandHandler> logger)
    {
        _signalRService = signalRService;
        _logger = logger;
    }

    public async Task Handle(DisconnectFromHubCommand request, CancellationToken cancellationToken)
    {
        try
        {

            await _signalRService.Disconnect(request.Domain);
        }
        catch (Exception ex)
        {
            _logger.LogError($"DisconnectFromHubCommandHandler: Exception occurred while disconnecting from hub: {request.Domain}'. {ex.Message}");
            // Rethrown so the caller sees the failure, after the log entry has recorded the
            // domain.
            throw;
        }
    }
}
