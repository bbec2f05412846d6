namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    /// <summary>
    /// The queue that hydrates files (Download, HydratePin).
    /// </summary>
    public interface IDownloadQueueService : IBaseQueueService { }
}
