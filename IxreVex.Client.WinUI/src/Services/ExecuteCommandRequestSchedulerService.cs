using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.WinUI.Interfaces;
using Timer = System.Timers.Timer;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// Runs ExecCommandRequestCommand about once a second while the connection monitor reports online;
/// each run rearms the timer only after it finishes.
/// </summary>
public class ExecuteCommandRequestSchedulerService : IExecuteCommandRequestSchedulerService
{
    private readonly Timer _timer;
    private readonly ILogger<ExecuteCommandRequestSchedulerService> _logger;
    private readonly IMediator _mediator;
    private readonly IInternetConnectionMonitorService _internetConnectionMonitorService;
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly double _interval = TimeSpan.FromSeconds(1).TotalMilliseconds;

    public ExecuteCommandRequestSchedulerService(IMediator mediator, IInternetConnectionMonitorService internetConnectionMonitorService, ILogger<ExecuteCommandRequestSchedulerService> logger)
    {
        _mediator = mediator;
        _internetConnectionMonitorService = internetConnectionMonitorService;
        _logger = logger;
        // AutoReset is off, so the timer fires once and ExecuteAsync restarts it in finally; runs
        // never overlap through the timer itself.
        _timer = new Timer(_interval)
        {
            AutoReset = false,
        };
        _timer.Elapsed += (_, _) => Task.Run(ExecuteAsync);
    }

    public void Start()
    {
        _timer.Start();
    }

    public void Stop()
    {
        _timer.Stop();
    }

    private async Task ExecuteAsync()
    {
        // A zero timeout makes a second caller return at once instead of queueing behind a run
        // still in progress.
        if (!await _semaphore.WaitAsync(0))
        {
            return;
        }

        try
        {
            if (_internetConnectionMonitorService.IsConnected)
            {
                await _mediator.Send(new ExecCommandRequestCommand()).ConfigureAwait(false);
            }
            else
            {
                _logger.LogWarning("Skipped execution because internet is not connected.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while executing ExecCommandRequestCommand.");
        }
        finally
        {
            _semaphore.Release();
            // Rearming after release keeps the loop alive even when the send throws, but a Stop
            // issued during a run is undone here.
            _timer.Start();
        }
    }
}
