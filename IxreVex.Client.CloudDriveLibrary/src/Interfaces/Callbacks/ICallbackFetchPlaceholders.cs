namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    /// <summary>
    /// Answers FETCH_PLACEHOLDERS and its cancel.
    /// </summary>
    public interface ICallbackFetchPlaceholders : ICallbackHandler, ICallbackCancelHandler { }
}
