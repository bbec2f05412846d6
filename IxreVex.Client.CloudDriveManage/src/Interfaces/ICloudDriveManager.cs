/*
 * Declares how callers start and stop the cloud drive, read its configuration, and turn a local
 * path into a placeholder, optionally with a given identity.
 */
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;

namespace IxreVex.Client.CloudDriveManage.Interfaces
{
    public interface ICloudDriveManager
    {
        Task StartDriveAsync();
        Task StopDriveAsync();
        CloudDriveConfig GetConfiguration();
        Task SyncPlaceholder(string fullpath);
        Task SyncPlaceholder(string fullpath, string virtualFileId);
    }
}
