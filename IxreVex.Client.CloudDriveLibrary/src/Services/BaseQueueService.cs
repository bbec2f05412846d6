/*
 * Runs queued tasks on a fixed pool of background workers that all take from one blocking queue. A
 * second loop releases delayed retries and prunes expired ignore entries once a second. Tasks are
 * keyed by operation type plus path, and that key ties the state together. _queuedTasks holds the
 * latest task per key, so a task enqueued again before a worker takes it replaces the waiting one
 * instead of running twice. Subclasses supply the work in InvokeTaskMethodAsync and a hook,
 * OnTaskEnqueue, that runs as each task is added. Dispose cancels both loops and closes the queue.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Extensions;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
    public abstract class BaseQueueService : IBaseQueueService, IDisposable
    {
        /// <summary>
        /// Workers take from here. The object taken may be stale, because the worker swaps in the
        /// newest task for its key from _queuedTasks.
        /// </summary>
        private readonly BlockingCollection<QueueTask> _taskQueue = new();
        /// <summary>
        /// Tasks waiting for their retry time, one per key; the retry loop moves them to the queue
        /// once that time has passed.
        /// </summary>
        private readonly ConcurrentDictionary<string, QueueTask> _pendingRetries = new();
        private readonly ConcurrentDictionary<string, QueueTask> _queuedTasks = new();
        /// <summary>
        /// Maps each key to a UTC expiry. Entries are dropped when read after expiry or by the
        /// retry loop's sweep.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _ignoreList = new();
        private readonly CancellationTokenSource _cts = new();

        private readonly ILogger _logger;
        private readonly int _maxWorkerThreads;
        private readonly bool _waitOnRetry;

        private Task _retryProcessorTask;

        private const int DefaultMaxThreads = 5;
        private const int RetryCheckInterval = 1000; // 1 second
        private const int DefaultIgnoreDurationMs = 30_000; // 30 seconds

        public BaseQueueService(ILogger logger, int maxWorkerThreads = DefaultMaxThreads, bool waitOnRetry = false)
        {
            _logger = logger;
            _maxWorkerThreads = maxWorkerThreads;
            _waitOnRetry = waitOnRetry;

            // Workers and the retry loop start here, so the service is live as soon as the
            // constructor returns.
            StartWorkers();
            StartRetryProcessor();
        }
        public abstract Task InvokeTaskMethodAsync(QueueTask task);
        public abstract void OnTaskEnqueue(QueueTask task);

        // Ignore list management
        public void AddToIgnoreList(QueueTask task, TimeSpan? duration = null)
        {
            var key = GetTaskKey(task);
            // With no duration the entry lasts 30 seconds; a second call for the same key resets
            // the expiry.
            var expiration = DateTime.UtcNow.Add(duration ?? TimeSpan.FromMilliseconds(DefaultIgnoreDurationMs));
            _ignoreList.AddOrUpdate(key, expiration, (_, _) => expiration);
        }

        public void RemoveFromIgnoreList(QueueTask task)
        {
            var key = GetTaskKey(task);
            if (_ignoreList.TryRemove(key, out _))
            {
                _logger.LogDebug($"Removed task from ignore list: {task.Type} for {task.FullPath}");
            }
        }

        public bool IsInIgnoreList(QueueTask task)
        {
            var key = GetTaskKey(task);
            if (_ignoreList.TryGetValue(key, out var expiration))
            {
                if (DateTime.UtcNow < expiration)
                {
                    return true;
                }
                // An expired entry is removed on read, so the check also cleans up.
                _ignoreList.TryRemove(key, out _);
            }
            return false;
        }

        private void CleanIgnoreList()
        {
            var now = DateTime.UtcNow;
            // Iterates a snapshot, so entries added or removed meanwhile don't disturb the loop.
            foreach (var entry in _ignoreList.ToArray())
            {
                if (now >= entry.Value)
                {
                    _ignoreList.TryRemove(entry.Key, out _);
                }
            }
        }

        // Worker and retry management
        private void StartWorkers()
        {
            for (int i = 0; i < _maxWorkerThreads; i++)
            {
                // Each worker is one long-running loop; with maxWorkerThreads of 0 nothing is
                // started and queued tasks never run.
                Task.Run(ProcessTasksAsync, _cts.Token);
            }
        }

        private void StartRetryProcessor()
        {
            _retryProcessorTask = Task.Run(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    await ProcessPendingRetriesAsync();
                    CleanIgnoreList();
                    // Cancelling during the delay throws out of the lambda and ends the loop;
                    // Dispose expects that exception.
                    await Task.Delay(RetryCheckInterval, _cts.Token);
                }
            }, _cts.Token);
        }

        // Enqueue logic
        public void EnqueueTask(QueueTask task)
        {
            var key = GetTaskKey(task);

            // An ignore entry suppresses one enqueue only: the matching task is dropped and the
            // entry removed, so the next task for the key goes through.
            if (IsInIgnoreList(task))
            {
                _logger.LogDebug($"Skipping ignored task: {task.Type} for {task.FullPath}");
                RemoveFromIgnoreList(task);
                return;
            }

            // Replacing drops any pending retry for the key. A task still waiting in the queue
            // takes the new task's place there (the worker runs the latest one); otherwise the new
            // task goes through the add path below.
            if (TaskAlreadyExists(task))
            {
                _logger.LogDebug($"Replacing existing task: {task.Type} for {task.FullPath}");
                _pendingRetries.TryRemove(key, out _);
                if (_queuedTasks.TryGetValue(key, out var queued) && _queuedTasks.TryUpdate(key, task, queued))
                    return;
            }

            // With waitOnRetry, a task that has already failed waits out its back-off in
            // _pendingRetries instead of going straight to the queue.
            if (_waitOnRetry && task.NumberOfRetries > 0)
            {
                ScheduleRetry(task);
            }
            else
            {
                AddToQueue(task);
            }
        }

        private bool TaskAlreadyExists(QueueTask task)
        {
            var key = GetTaskKey(task);
            return _queuedTasks.ContainsKey(key) || _pendingRetries.ContainsKey(key);
        }

        // Retry management
        private void ScheduleRetry(QueueTask task)
        {
            var key = GetTaskKey(task);
            // E.g. NumberOfRetries 3 gives 3000 ms, and 6 or more gives 30000 ms. A key already
            // pending is replaced by the incoming task as is, without a new scheduled time.
            var delay = CalculateRetryDelay(task);
            _pendingRetries.AddOrUpdate(key,
                _ => task.WithScheduledTime(DateTime.UtcNow.AddMilliseconds(delay)),
                (_, existing) => task);
        }

        private async Task ProcessPendingRetriesAsync()
        {
            var now = DateTime.UtcNow;
            foreach (var entry in _pendingRetries.ToArray())
            {
                // TryRemove guards against EnqueueTask having dropped the entry since the
                // snapshot, and only the caller that removes it adds it to the queue.
                if (now >= entry.Value.ScheduledTime && _pendingRetries.TryRemove(entry.Key, out var task))
                {
                    AddToQueue(task);
                }
            }
        }

        // Task Processing
        private async Task ProcessTasksAsync()
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    // Waits up to a second so the loop rechecks cancellation; a cancelled token
                    // throws OperationCanceledException, which stops the worker below.
                    if (_taskQueue.TryTake(out var task, RetryCheckInterval, _cts.Token))
                    {
                        var key = GetTaskKey(task);
                        // The key is cleared before the task runs, so the same task can be queued
                        // again while it executes. The entry holds the latest task for the key.
                        if (_queuedTasks.TryRemove(key, out var latest))
                            task = latest;

                        _logger.LogInformation($"Processing task: {task.Type} for {task.FullPath}");
                        await InvokeTaskMethodAsync(task);
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any other failure of one task is logged and the worker keeps going.
                    _logger.LogError(ex, "Error processing task");
                }
            }
        }

        private void AddToQueue(QueueTask task)
        {
            // After Dispose has called CompleteAdding, tasks are dropped and OnTaskEnqueue isn't
            // called.
            if (!_taskQueue.IsAddingCompleted)
            {
                OnTaskEnqueue(task);
                var key = GetTaskKey(task);
                // Set before the duplicate check, so a skipped download still updates the task the
                // worker will run for that key.
                _queuedTasks[key] = task;

                if(task.Type == OperationType.Download)
                {
                    // For downloads, an entry with the same path already in the queue is enough;
                    // the worker picks up the stored latest task when it takes that entry.
                    if (_taskQueue.Any(t => t.FullPath == task.FullPath && t.Type == task.Type))
                        return;
                }

                _taskQueue.Add(task, _cts.Token);
            }
        }

        /// <summary>
        /// E.g. a download of C:\Drive\a.txt gets the key "Download|C:\Drive\a.txt" (enum name,
        /// then path), so the same path with another operation type is tracked separately.
        /// </summary>
        private static string GetTaskKey(QueueTask task) => $"{task.Type}|{task.FullPath}";

        private static int CalculateRetryDelay(QueueTask task)
        {
            if (task.NumberOfRetries > 5)
            {
                return DefaultIgnoreDurationMs;
            }
            return 1000 * task.NumberOfRetries;
        }

        // Dispose
        public void Dispose()
        {
            _cts.Cancel();
            _taskQueue.CompleteAdding();

            try
            {
                // Only the retry loop's task is kept, so only it is waited on. Its cancellation
                // surfaces as an AggregateException of OperationCanceledException, which is
                // swallowed.
                Task.WaitAll(_retryProcessorTask);
            }
            catch (AggregateException ex) when (ex.InnerExceptions.All(e => e is OperationCanceledException))
            {
            }
            _taskQueue.Dispose();
            _cts.Dispose();

            _pendingRetries.Clear();
            _queuedTasks.Clear();
            _ignoreList.Clear();
        }
    }
}
