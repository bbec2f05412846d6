using MediatR;
using IxreVex.Client.Core.Controls.Queries.Authorization;
using Microsoft.Extensions.Logging;
using IxreVex.Client.WinUI.Interfaces;
using System.Timers;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// Service for scheduling synchronization operations
/// </summary>
public class SyncSchedulerService : ISyncSchedulerService
{
    /// <summary>
    /// Medaitr instance for sending and receiving notifications
    /// </summary>
    private readonly IMediator _mediator;
    
    /// <summary>
    /// Timer for scheduling synchronization
    /// </summary>
    private readonly System.Timers.Timer _timer;

    /// <summary>
    /// Logger instance for logging
    /// </summary>
    private readonly ILogger<SyncSchedulerService> _logger;

    /// <summary>
    /// Notifier for local scanning completion
    /// </summary>
    private readonly ILocalScanningCompletionNotifier _notifier;

    /// <summary>
    /// Interval for synchronization in milliseconds
    /// </summary>
    private readonly long _interval = 600000L;

    /// <summary>
    /// Constructor for SyncSchedulerService
    /// </summary>
    /// <param name="mediator">The mediator</param>
    /// <param name="logger">The logger</param>
    /// <param name="notifier">The notifier</param>
    public SyncSchedulerService(IMediator mediator, ILogger<SyncSchedulerService> logger, ILocalScanningCompletionNotifier notifier)
    {
        // Ticks every 600000 ms, which is 10 minutes; the timer does not run until Start is
        // called.
        _timer = new System.Timers.Timer(_interval);
        // Elapsed runs on a thread-pool thread, and a slow check can overlap the next tick.
        _timer.Elapsed += async (_, _) => await Sync();
        _mediator = mediator;
        _logger = logger;
        _notifier = notifier;
    }

    /// <summary>
    /// Starts the synchronization timer
    /// </summary>
    public void Start()
    {
       // Start and Stop only toggle the timer and can be called again.
       _timer.Start();
    }

    /// <summary>
    /// Stops the synchronization timer
    /// </summary>
    public void Stop()
    {
        _timer.Stop();
    }

    /// <summary>
    /// Synchronizes the data
    /// </summary>
    private async Task Sync()
    {
        try
        {
            // Check if the user is authorized
            await _mediator.Send(new CheckAuthorizationQuery());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Scheduled authorization check failed");
        }
    }
}
