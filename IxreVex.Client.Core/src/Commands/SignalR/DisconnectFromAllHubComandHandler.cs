/*
 * Disconnects the hub client from all of its connections, logging and then rethrowing any failure.
 */
using FluentValidation;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Vanara.Extensions;
using Microsoft.Extensions.Logging;
using IxreVex.Client.HubClient.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.SignalR;
public class DisconnectFromAllHubComandHandler : IRequestHandler<DisconnectFromAllHubComand>
{
    private readonly IHubClient _signalRService;
    private readonly ILogger<DisconnectFromAllHubComandHandler> _logger;
    public DisconnectFromAllHubComandHandler(IHubClient signalRService, IAuthenticationService authenticationService, ILogger<DisconnectFromAllHubComandHandler> logger)
    {
        _signalRService = signalRService;
        _logger = logger;
    }

    public async Task Handle(DisconnectFromAllHubComand request, CancellationToken cancellationToken)
    {
        try
        {
            // Unlike the connect handlers, this one rethrows a failure after logging it, so the
            // caller sees it.
            await _signalRService.DisconnectAll();
        }
        catch (Exception ex)
        {
            _logger.LogError($"DisconnectFromHubCommandHandler: Exception occurred while disconnecting from hub'. {ex.Message}");
            throw;
        }
    }
}
