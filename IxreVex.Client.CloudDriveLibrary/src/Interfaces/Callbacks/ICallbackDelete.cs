namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    /// <summary>
    /// Answers NOTIFY_DELETE and NOTIFY_DELETE_COMPLETION.
    /// </summary>
    public interface ICallbackDelete : ICallbackHandler, ICallbackCompletionHandler { }
}
