/*
 * File operations queue, which adds no members to the base queue contract.
 */
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    public interface IFileOperationsQueueService : IBaseQueueService { }
}
