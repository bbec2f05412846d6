/*
 * Runs a cleanup of hydrated cloud-drive files through the mediator once local scanning has
 * completed, first right after Start and then on every timer tick. Both the initial run and each
 * tick go through Task.Run, wait on the notifier's ScanningCompleted task, and then call Sync.
 * Sync uses a static lock and flag, shared by every instance, so a run that overlaps one already
 * in progress is skipped with a warning rather than queued. Cleanup errors are logged and never
 * reach the caller or the timer.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.WinUI.Interfaces;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace IxreVex.Client.WinUI.Services;

public class CleanupSchedulerService : ICleanupSchedulerService
{
    private readonly IMediator _mediator;
    private readonly System.Timers.Timer _timer;

    /// <summary>
    /// 2 × 60 × 60 × 1000 = 7,200,000 ms between ticks.
    /// </summary>
    private const double _interval = 2 * 60 * 60 * 1000; // 2 hours;
    private readonly ILogger<CleanupSchedulerService> _logger;

    private static readonly object _lock = new object();
    private static bool _isRunning = false;
    private readonly ILocalScanningCompletionNotifier _notifier;

    public CleanupSchedulerService(IMediator mediator
        , ILogger<CleanupSchedulerService> logger
        , ILocalScanningCompletionNotifier notifier)
    {
        _mediator = mediator;
        _timer = new System.Timers.Timer(_interval);
        _timer.Elapsed += OnTimerElapsed;
        _timer.AutoReset = true;
        _logger = logger;
        _notifier = notifier;
    }

    public void Start()
    {

        // The initial run does not wait for the first two-hour tick, and Start returns without
        // waiting for it to finish.
        Task.Run(async () =>
              {
                  try
                  {
                      // Cleanup is held back until scanning has finished; if that task faults, the
                      // catch logs the failure and no initial cleanup runs.
                      await _notifier.ScanningCompleted;
                      await Sync();
                  }
                  catch (Exception ex)
                  {
                      _logger.LogError($"[CleanupSchedulerService] Initial Sync failed: {ex.Message}");
                  }
              });

        _timer.Start();
    }

    public void Stop()
    {
        _timer.Stop();
        _isRunning = false;
    }

    private void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
          // Elapsed fires on a thread-pool thread; Task.Run keeps the handler synchronous while
          // the async work continues separately.
          Task.Run(async () =>
        {
            try
            {
                // Exceptions from this wait are swallowed here, while failures inside the cleanup
                // itself are already logged by Sync.
                await _notifier.ScanningCompleted;
                await Sync();
            }
            catch (Exception)
            {
            }
            
        });
    }

    private async Task Sync()
    {
        // An await cannot appear inside a lock, so the flag is claimed under the lock and the lock
        // is released before the command is awaited.
        lock (_lock)
        {
            if (_isRunning)
            {
                _logger.LogWarning($"[CleanupSchedulerService] already running.");
                return;
            }
            _isRunning = true;
        }

        try
        {
            _logger.LogInformation($"[CleanupSchedulerService] Sync started at {DateTime.Now:HH:mm:ss}");
            await _mediator.Send(new CleanupHydratedFilesCommand());
            _logger.LogInformation($"[CleanupSchedulerService] Sync completed at {DateTime.Now:HH:mm:ss}");
        }
        catch (Exception ex)
        {
            _logger.LogError($"[CleanupSchedulerService] Sync error: {ex.Message}");
        }
        finally
        {
            // The flag is cleared in finally so the next tick can run even after the command
            // throws.
            lock (_lock)
            {
                _isRunning = false;
            }
        }
    }
}
