/*
 * Sets a queue task's scheduled time in place and returns the same task for chaining.
 */
using IxreVex.Client.CloudDriveLibrary.Models;
using System;

namespace IxreVex.Client.CloudDriveLibrary.Extensions;

public static class TaskWithScheduledTime
{
    public static QueueTask WithScheduledTime(this QueueTask task, DateTime scheduledTime)
    {
        task.ScheduledTime = scheduledTime;
        return task;
    }
}
