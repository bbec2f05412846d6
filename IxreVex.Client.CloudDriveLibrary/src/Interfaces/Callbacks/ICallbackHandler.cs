using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    /// <summary>
    /// The common CF_CALLBACK signature. Both structs are passed by read-only reference from the
    /// native callback and must not be kept after it returns.
    /// </summary>
    public interface ICallbackHandler
    {
        #region SYNC_FILTER_CALLBACKS.FETCH_DATA
        /// <summary>
        /// CF_CALLBACK handler for CF_CALLBACK_TYPE_FETCH_DATA
        /// </summary>
        /// <param name="CallbackInfo">CF_CALLBACK_INFO struct (ref)</param>
        /// <param name="CallbackParameters">CF_CALLBACK_PARAMETERS struct (ref)</param>
        void Handle(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters);
        #endregion
    }
}
