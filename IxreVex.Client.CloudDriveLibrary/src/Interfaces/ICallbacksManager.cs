using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    /// <summary>
    /// Interface for managing CloudDrive callbacks.
    /// </summary>
    public interface ICallbacksManager
    {
        /// <summary>
        /// Gets the callback registrations in the CloudDrive.
        /// </summary>
        CF_CALLBACK_REGISTRATION[] CallbacksTable { get; }
    }
}
