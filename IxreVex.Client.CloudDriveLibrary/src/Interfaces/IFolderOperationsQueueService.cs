namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    /// <summary>
    /// The queue for folder creates; one folder at a time.
    /// </summary>
    public interface IFolderOperationsQueueService : IBaseQueueService { }
}
