/*
 * Contract for a handler called with cloud-filter callback info and parameters when an operation
 * completes. CallbackRenameOrMove implements it by acknowledging success.
 */
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    public interface ICallbackCompletionHandler
    {
        #region SYNC_FILTER_CALLBACKS.COMPLETE_FETCH_DATA
        void CompleteHandle(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters);
        #endregion
    }
}
