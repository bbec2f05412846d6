/*
 * Defines a MediatR request that sets whether the system tray window is pinned, and a handler that
 * passes the new value to IPinSysTrayHandleService and reports the outcome as a boolean.
 * Exceptions from the service are caught and logged, so the caller receives false rather than an
 * exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.SysTray;

/// <summary>
/// Command to set whether the system tray window should be pinned.
/// </summary>
public class SetSysTrayPinCommand : IRequest<Boolean>
{
    public Boolean NewValue { get; set; }
}

/// <summary>
/// Handler for <see cref="SetSysTrayPinCommand"/>.
/// </summary>
public class SetSysTrayPinCommandHandler : IRequestHandler<SetSysTrayPinCommand, Boolean>
{
    private readonly IPinSysTrayHandleService _pinSysTrayHandleService;
    private readonly ILogger<SetSysTrayPinCommandHandler> _logger;

    public SetSysTrayPinCommandHandler(IPinSysTrayHandleService pinSysTrayHandleService, ILogger<SetSysTrayPinCommandHandler> logger)
    {
        _pinSysTrayHandleService = pinSysTrayHandleService;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Returns true once SetSysTrayPinnedAsync completes, and false for an exception of any type.
    /// The cancellation token is not passed on to the service.
    /// </summary>
    public async Task<Boolean> Handle(SetSysTrayPinCommand request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation($"Setting system tray window pinned state: {request.NewValue}");
            await _pinSysTrayHandleService.SetSysTrayPinnedAsync(request.NewValue);
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError($"SetSysTrayPinCommandHandler: Exception occurred while setting pinned state of system tray window '{request.NewValue}'. {e.Message}");
            return false;
        }
    }
}
