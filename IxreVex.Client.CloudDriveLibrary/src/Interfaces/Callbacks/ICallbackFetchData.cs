namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    /// <summary>
    /// Answers FETCH_DATA (hydration) and CANCEL_FETCH_DATA.
    /// </summary>
    public interface ICallbackFetchData : ICallbackHandler, ICallbackCancelHandler { }
}
