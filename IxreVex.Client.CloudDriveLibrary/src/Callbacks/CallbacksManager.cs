/*
 * Builds the table of cloud-filter callback registrations from four injected handlers, binding
 * each handler method to one callback type. The table is built once in the constructor and only
 * exposed for reading. Fetch data registers both its fetch and cancel methods, and delete
 * registers both notify and completion. The rename handler registers only Handle for
 * NOTIFY_RENAME, so its CompleteHandle is not in this table.
 */
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using System;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks
{
    /// <summary>
    /// Holds the callback registrations for the CloudDrive.
    /// </summary>
    public class CallbacksManager : ICallbacksManager
    {
        #region Services

        /// <summary>
        /// These fields keep the handler objects referenced for as long as the manager exists,
        /// alongside the delegates built from their methods.
        /// </summary>
        private ICallbackFetchPlaceholders _callbackFetchPlaceholders;
        private ICallbackFetchData _callbackFetchData;
        private ICallbackRenameOrMove _callbackRenameOrMove;
        private ICallbackDelete _callbackDelete;

        #endregion

        /// <summary>
        /// Gets the callback registrations in the CloudDrive.
        /// </summary>
        public CF_CALLBACK_REGISTRATION[] CallbacksTable { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="callbackFetchPlaceholders">Callback for fetching placeholders.</param>
        /// <param name="callbackFetchData">Callback for fetching data.</param>
        /// <param name="callbackRenameOrMove">Callback for renaming or moving files.</param>
        /// <param name="callbackDelete">Callback for deleting files.</param>
        public CallbacksManager(
            ICallbackFetchPlaceholders callbackFetchPlaceholders,
            ICallbackFetchData callbackFetchData,
            ICallbackRenameOrMove callbackRenameOrMove,
            ICallbackDelete callbackDelete
        )
        {
            _callbackFetchPlaceholders = callbackFetchPlaceholders ?? throw new ArgumentNullException(nameof(callbackFetchPlaceholders));
            _callbackFetchData = callbackFetchData ?? throw new ArgumentNullException(nameof(callbackFetchData));
            _callbackRenameOrMove = callbackRenameOrMove ?? throw new ArgumentNullException(nameof(callbackRenameOrMove));
            _callbackDelete = callbackDelete ?? throw new ArgumentNullException(nameof(callbackDelete));

            // The array ends with CF_CALLBACK_REGISTRATION_END, the terminator the cloud filter
            // API looks for when it reads the table. A new registration must go before it.
            CallbacksTable = new[]
            {
                new CF_CALLBACK_REGISTRATION
                {
                    // Each delegate is created once and stored in the table property. It stays
                    // reachable while the manager is alive, which native callers need because they
                    // hold only a function pointer.
                    Callback = new CF_CALLBACK(_callbackFetchPlaceholders.Handle),
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Callback = new CF_CALLBACK(_callbackFetchData.Handle),
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Callback = new CF_CALLBACK(_callbackFetchData.Cancel),
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_CANCEL_FETCH_DATA
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Callback = new CF_CALLBACK(_callbackRenameOrMove.Handle),
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Callback = new CF_CALLBACK(_callbackDelete.Handle),
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DELETE
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Callback = new CF_CALLBACK(_callbackDelete.CompleteHandle),
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DELETE_COMPLETION
                },
                CF_CALLBACK_REGISTRATION.CF_CALLBACK_REGISTRATION_END
            };
        }
    }
}
