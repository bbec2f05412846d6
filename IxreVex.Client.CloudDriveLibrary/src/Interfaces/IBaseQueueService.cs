/*
 * Queue contract: tasks are enqueued for processing, or added to an ignore list, optionally for a
 * given duration.
 */
using IxreVex.Client.CloudDriveLibrary.Models;
using System;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    public interface IBaseQueueService : IDisposable
    {
        void EnqueueTask(QueueTask task);
        void AddToIgnoreList(QueueTask task, TimeSpan? duration = null);
    }
}
