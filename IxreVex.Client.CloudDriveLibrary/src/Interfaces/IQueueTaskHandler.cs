using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.Data.Entities;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    /// <summary>
    /// Handles queue tasks.
    /// </summary>
    public interface IQueueTaskHandler<T>
    {
        /// <summary>
        /// Handles queue task.
        /// </summary>
        /// <param name="task">Queue task with operation parameters.</param>
        Task HandleAsync(QueueTask task);
    }
}
