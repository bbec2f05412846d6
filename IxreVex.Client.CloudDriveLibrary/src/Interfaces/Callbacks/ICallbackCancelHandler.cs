using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    /// <summary>
    /// Handles the system's request to cancel a data fetch. It uses the CF_CALLBACK signature, so
    /// it can be registered directly.
    /// </summary>
    public interface ICallbackCancelHandler
    { 
        #region SYNC_FILTER_CALLBACKS.CANCEL_FETCH_DATA
        /// <summary>
        /// CF_CALLBACK handler for CF_CALLBACK_TYPE_CANCEL_FETCH_DATA
        /// </summary>
        /// <param name="CallbackInfo">CF_CALLBACK_INFO struct (ref)</param>
        /// <param name="CallbackParameters">CF_CALLBACK_PARAMETERS struct (ref)</param>
        void Cancel(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters);
        #endregion
    }
}
