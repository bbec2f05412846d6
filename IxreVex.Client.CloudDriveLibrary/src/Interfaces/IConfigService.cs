/*
 * Exposes the cloud drive context and a settable sync root id. Initialize takes a
 * CloudDriveConfig.
 */
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    // ReSharper disable once InconsistentNaming
    public interface IConfigService
    {
        CloudDriveContext CloudDriveContext { get; }
        string SyncRootId { get; set; }
        void Initialize(CloudDriveConfig config);
    }
}
