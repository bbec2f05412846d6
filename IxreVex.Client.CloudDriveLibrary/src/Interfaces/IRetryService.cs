/*
 * Executes an async operation, with or without a result, and returns its task.
 */
using System;
using System.Threading.Tasks;


namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    public interface IRetryService
    {
        Task<T> ExecuteAsync<T>(Func<Task<T>> operation);
        Task ExecuteAsync(Func<Task> operation);
    }
}
