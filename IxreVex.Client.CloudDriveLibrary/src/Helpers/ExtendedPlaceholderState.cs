using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Models;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Vanara.PInvoke;
using static Vanara.Extensions.FileTimeExtensions;
using static Vanara.PInvoke.CldApi;
using static Vanara.PInvoke.Kernel32;

namespace IxreVex.Client.CloudDriveLibrary.Helpers
{
    /// <summary>
    /// Snapshot of one path's placeholder state, refreshed from find data. It owns a lazily opened
    /// CldApi handle that Dispose closes.
    /// </summary>
    public class ExtendedPlaceholderState : IDisposable
    {
        /// <summary>
        /// Only the lazily opened handle is released, and the field is cleared. Later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _safeFileHandleForCldApi?.Dispose();
                    _safeFileHandleForCldApi = null;
                }
                _disposed = true;
            }
        }

        private readonly string _fullpath;
        private CF_PLACEHOLDER_STANDARD_INFO? _placeholderInfoStandard;
        private SafeCreateFileForCldApi _safeFileHandleForCldApi;
        private bool _disposed;

        public CF_PLACEHOLDER_STATE PlaceholderState { get; private set; }
        public FileAttributes Attributes { get; private set; }
        public DateTime LastWriteTime { get; private set; }
        public ulong FileSize { get; private set; }
        public string ETag { get; private set; }
        /// <summary>
        /// Gets or sets the file identity. 
        /// This should usually be tied to your backend or your local data id. Its used to init the meta-data for when the placeholders are recreated.
        /// </summary>

        public string FileId { get; set; }
        public string Fullpath => _fullpath;
        public bool IsPlaceholder => PlaceholderState.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_PLACEHOLDER);
        public bool IsDirectory => Attributes.HasFlag(FileAttributes.Directory);

        /// <summary>
        /// The handle is opened on first use and reused until Dispose. IsDirectory must already be
        /// loaded because it is passed to the open.
        /// </summary>
        public HFILE SafeFileHandleForCldApi =>
             (HFILE)(_safeFileHandleForCldApi ??= new SafeCreateFileForCldApi(_fullpath, IsDirectory));


        /// <summary>
        /// Placeholder Info Standard property. Loads and caches it if not already loaded.
        /// </summary>
        public CF_PLACEHOLDER_STANDARD_INFO PlaceholderInfoStandard
        {
            // The cache lives until SetValuesByFindData clears it. A non-placeholder or empty path
            // caches a default struct, so real info appears only after a Reload.
            get
            {
                // Return cached value if it exists
                if (_placeholderInfoStandard.HasValue)
                {
                    return _placeholderInfoStandard.Value;
                }

                // If the full path is not set or the file is not a placeholder, initialize and return default
                if (string.IsNullOrEmpty(_fullpath) || !PlaceholderState.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_PLACEHOLDER))
                {
                    _placeholderInfoStandard = new CF_PLACEHOLDER_STANDARD_INFO(); // Set default
                }
                else
                {
                    // Fetch placeholder info from FileHandle and cache it
                    _placeholderInfoStandard = CloudDriveHelper.GetPlaceholderInfoStandard(SafeFileHandleForCldApi);
                }

                return _placeholderInfoStandard.Value;
            }
        }

        #region Constructor

        /// <summary>
        /// Reads the path's find data (a missing path leaves the defaults). FileId starts empty, so
        /// a conversion gets an empty identity until UpdatePlaceholderIdentity sets the real one.
        /// </summary>
        public ExtendedPlaceholderState(string fullPath)
        {
            _fullpath = fullPath;
            FileId = string.Empty;

            using SafeSearchHandle sh = FindFirstFile(@"\\?\" + fullPath, out var findData);
            if (!sh.IsInvalid)
            {
                SetValuesByFindData(findData);
            }
        }

        /// <summary>
        /// Every Reload passes through here. It resets the standard-info cache so the next read
        /// fetches fresh data from the handle.
        /// </summary>
        private void SetValuesByFindData(in WIN32_FIND_DATA findData)
        {
            PlaceholderState = CfGetPlaceholderStateFromFindData(findData);
            Attributes = findData.dwFileAttributes;
            LastWriteTime = findData.ftLastWriteTime.ToDateTime(DateTimeKind.Local);
            _placeholderInfoStandard = null;
            FileSize = findData.FileSize;
            ETag = GenerateETag(LastWriteTime, FileSize);
        }

        /// <summary>
        /// The time is taken as UTC ticks, so the tag does not depend on the time zone. Example:
        /// ticks 638000000000000000 and size 42 give "_638000000000000000_42".
        /// </summary>
        private static string GenerateETag(DateTime lastWriteTime, ulong fileSize)
        {
            long ticks = lastWriteTime.ToUniversalTime().Ticks;
            return $"_{ticks}_{fileSize}";
        }
        #endregion

        /// <summary>
        /// Returns true without work if the file is already a placeholder. markInSync picks
        /// MARK_IN_SYNC; otherwise on-demand population is enabled. The two flags are never
        /// combined. The exclusive oplock open fails while another handle holds the file.
        /// </summary>
        public bool ConvertToPlaceholder(bool markInSync, ILogger logger)
        {
            if (string.IsNullOrEmpty(_fullpath))
                return false;

            if (IsPlaceholder)
                return true; // Already converted.

            logger.LogInformation("ConvertToPlaceholder path: " + _fullpath);

            // Open with Oplock handle
            using var hHandle = new SafeOpenFileWithOplock(_fullpath, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_EXCLUSIVE);
            if (hHandle.IsInvalid)
            {
                logger.LogError($"ConvertToPlaceholder FAILED: Invalid Handle!: {System.Diagnostics.TraceLevel.Warning}");
                return false;
            }

            CF_CONVERT_FLAGS conFlag = CF_CONVERT_FLAGS.CF_CONVERT_FLAG_NONE;
            if (markInSync)
            {
                conFlag = CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC;
            }
            else
            {
                conFlag = CF_CONVERT_FLAGS.CF_CONVERT_FLAG_ENABLE_ON_DEMAND_POPULATION;
            }


            // Allocate unmanaged memory for the file identity
            IntPtr fileIdentityPtr = IntPtr.Zero;
            try
            {
                fileIdentityPtr = Marshal.StringToCoTaskMemUni(FileId);
                // The length counts the null terminator: "42" gives 6 bytes. The buffer is freed
                // in finally, whatever the HRESULT.
                uint identityLength = (uint)((FileId.Length + 1) * 2);

                var hr = CfConvertToPlaceholder(
                    hHandle,
                    fileIdentityPtr,
                    identityLength,
                    conFlag,
                    out _,
                    IntPtr.Zero);

                if (hr != 0)
                {
                    logger.LogError($"ConvertToPlaceholder FAILED: HRESULT={hr}");
                    return false;
                }

                logger.LogInformation("ConvertToPlaceholder SUCCEEDED");
                // Reload refreshes PlaceholderState so IsPlaceholder turns true. It throws
                // FileNotFoundException if the path vanished in the meantime.
                Reload();
                return true;
            }
            finally
            {
                if (fileIdentityPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(fileIdentityPtr);
                }
            }
        }

        private static byte[] BuildIdentityBytes(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("File identity cannot be null or empty.", nameof(id));

            return Encoding.Unicode.GetBytes(id);
        }

        /// <summary>
        /// Content counts as absent only when ReparsePoint and Offline are both set; any other
        /// combination reports local content. File.GetAttributes throws if the path does not exist.
        /// </summary>
        public static bool HasContent(string filePath)
        {
            var attributes = File.GetAttributes(filePath);

            // True if file does not have the reparse point flag OR file does not have the offline flag.
            return !(attributes.HasFlag(FileAttributes.ReparsePoint) & attributes.HasFlag(FileAttributes.Offline));
        }


        /// <summary>
        /// True means the exclusive oplock open failed, which is taken as the file being open
        /// elsewhere. Files without local content always report false.
        /// </summary>
        public bool IsFileOpened()
        {
            if (!HasContent(_fullpath))
                return false;

            using var hHandle = new SafeOpenFileWithOplock(_fullpath, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_EXCLUSIVE);

            return hHandle.IsInvalid;
        }

        /// <summary>
        /// Requires a placeholder. When hydrateDehydratedFiles is false, a file without local
        /// content is skipped with false and no log. FileId changes only after the update succeeds.
        /// </summary>
        public bool UpdatePlaceholderIdentity(string newFileId, ILogger logger, bool hydrateDehydratedFiles = false)
        {
            if (string.IsNullOrEmpty(newFileId))
            {
                logger.LogError("The newFileId parameter cannot be null or empty.");
                return false;
            }

            logger.LogInformation("Updating placeholder identity for path: " + Fullpath);

            if (!IsPlaceholder)
            {
                logger.LogError($"The file at path '{Fullpath}' is not a placeholder.");
                return false;
            }
            
            if (!hydrateDehydratedFiles && !HasContent(Fullpath))
            {
                return false;
            }

            using var hHandle = new SafeOpenFileWithOplock(_fullpath, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_EXCLUSIVE);

                if (hHandle.IsInvalid)
            {
                logger.LogError($"fHandle is invalid for '{Fullpath}', fHandle.ToString: {hHandle.ToString()}");
                return false;
            }
            IntPtr fileIdentityPtr = IntPtr.Zero;
            try
            {
                // Allocate unmanaged memory for the file identity
                fileIdentityPtr = Marshal.StringToCoTaskMemUni(newFileId);

                uint identityLength = (uint)((newFileId.Length + 1) * 2); // Include null terminator

                long usn = 0;
                var result = Vanara.PInvoke.CldApi.CfUpdatePlaceholder(
                    hHandle,
                    IntPtr.Zero, // No metadata update
                    fileIdentityPtr, // File identity
                    identityLength, // File identity length
                    null,
                    0,
                    CF_UPDATE_FLAGS.CF_UPDATE_FLAG_NONE, // No update flags
                    ref usn,
                    IntPtr.Zero);

                if (result.Failed)
                {
                    logger.LogError($"Failed to update placeholder: HRESULT={result}");
                    return false;
                }

                FileId = newFileId;
                logger.LogInformation("Placeholder identity successfully updated to: " + newFileId + " for path: " + Fullpath);
                return true;
            }
            catch (Exception ex)
            {
                logger.LogError("Exception occurred while updating placeholder identity for path: " + Fullpath + ", Error: " + ex.Message);
                return false;
            }
            finally
            {
                // Free the allocated memory
                if (fileIdentityPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(fileIdentityPtr);
                }
            }
        }

        /// <summary>
        /// The \\?\ prefix lifts the MAX_PATH limit but needs an absolute path. A missing file
        /// throws rather than leaving stale values.
        /// </summary>
        public void Reload()
        {
            using SafeSearchHandle sh = FindFirstFile(@"\\?\" + _fullpath, out var findData);

            if (sh.IsInvalid)
            {
                throw new FileNotFoundException("Cannot reload placeholder data; file not found '" + _fullpath + "'.", _fullpath);
            }

            SetValuesByFindData(findData);
        }


        /// <summary>
        /// Hydrates the placeholder file by downloading its content from the provider
        /// </summary>
        public bool HydratePlaceholder()
        {
            if (string.IsNullOrEmpty(_fullpath))
                return false;

            if (!IsPlaceholder)
                return false;

            // FileInfo.Length throws for a directory, so directories pass -1, which requests the
            // whole range from offset 0.
            var fileInfo = new FileInfo(_fullpath);
            long fileSize = IsDirectory ? -1 : fileInfo.Length;
            var hr = Vanara.PInvoke.CldApi.CfHydratePlaceholder(SafeFileHandleForCldApi, 0, fileSize, CF_HYDRATE_FLAGS.CF_HYDRATE_FLAG_NONE, IntPtr.Zero);
            if (hr.Succeeded)
            {
                Reload();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dehydrates the placeholder file by freeing its local content while keeping the placeholder metadata
        /// </summary>
        public bool DehydratePlaceholder()
        {
            if (string.IsNullOrEmpty(_fullpath))
                return false;

            if (!IsPlaceholder)
                return false;

            // Can't dehydrate pinned items.
            if (PlaceholderInfoStandard.PinState == CF_PIN_STATE.CF_PIN_STATE_PINNED)
                return false;

            // The range 0 to -1 frees all local content.
            var hr = Vanara.PInvoke.CldApi.CfDehydratePlaceholder(
                SafeFileHandleForCldApi,
                0,
                -1,
                CF_DEHYDRATE_FLAGS.CF_DEHYDRATE_FLAG_NONE,
                IntPtr.Zero);

            if (hr.Succeeded)
            {
                // After dehydration, the pin is reset and the item is marked in sync. Each step is
                // followed by a Reload, so the next step compares against fresh state instead of
                // the cache.
                SetPinState(CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED);
                Reload();
                SetInSyncState(CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC);
                Reload();
                return true;
            }

            return false;
        }


        /// <summary>
        /// Update the pin state of the placeholder. 
        /// This controls whether or not the file is pinned, and should not be automatically dehydrated. 
        /// https://docs.microsoft.com/en-us/windows/desktop/api/cfapi/ne-cfapi-cf_pin_state
        /// </summary>
        public bool SetPinState(CF_PIN_STATE newState)
        {
            // The no-change check uses cached info, so a pin changed outside this object since the
            // last Reload can be reported as done without a call.
            if (!IsPlaceholder)
                return false;

            // No change needed, return success.
            if (PlaceholderInfoStandard.PinState == newState)
                return true;

            var hr = Vanara.PInvoke.CldApi.CfSetPinState(
                SafeFileHandleForCldApi,
                newState,
                CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_NONE,
                IntPtr.Zero);

            if (hr.Succeeded)
            {
                UpdateCachedPinState(newState);
            }

            return hr.Succeeded;
        }

        /// <summary>
        /// Set the in sync state of the placeholder. Basically making the file show gray (not synced with remote) or the normal green check mark (synced with remote).
        /// See the enum for the different options of synced and un-synced.
        /// https://docs.microsoft.com/en-us/windows/desktop/api/cfapi/ne-cfapi-cf_in_sync_state
        /// </summary>
        public bool SetInSyncState(CF_IN_SYNC_STATE inSyncState)
        {
            // The same cached comparison as SetPinState applies to the in-sync state.
            if (!IsPlaceholder)
                return false;

            // No change needed, return success.
            if (PlaceholderInfoStandard.InSyncState == inSyncState)
                return true;

            var hr = Vanara.PInvoke.CldApi.CfSetInSyncState(
                SafeFileHandleForCldApi,
                inSyncState,
                CF_SET_IN_SYNC_FLAGS.CF_SET_IN_SYNC_FLAG_NONE,
                IntPtr.Zero);

            if (hr.Succeeded)
            {
                if (_placeholderInfoStandard.HasValue)
                {
                    var info = _placeholderInfoStandard.Value;
                    info.InSyncState = inSyncState;
                    _placeholderInfoStandard = info; // Update cached value
                }

                // Adjust PlaceholderState directly using cached InSyncState
                PlaceholderState = (inSyncState == CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC)
                    ? (PlaceholderState | CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_IN_SYNC)
                    : (PlaceholderState & ~CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_IN_SYNC);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the cached pin state directly.
        /// </summary>
        private void UpdateCachedPinState(CF_PIN_STATE newState)
        {
            // Without a cached value nothing is stored; the next read fetches from disk.
            if (_placeholderInfoStandard.HasValue)
            {
                var info = _placeholderInfoStandard.Value;
                info.PinState = newState;
                _placeholderInfoStandard = info; // Update cachedvalue
            }
        }

        /// <summary>
        /// Converts an Office file containing extra data after its archive (generally after EOF) into a placeholder.
        /// See link to details : https://docs.microsoft.com/en-us/windows/desktop/api/cfapi/nf-cfapi-cfconverttoplaceholder
        /// </summary>
        public bool ConvertOfficeToPlaceholder(bool markInSync, ILogger logger)
        {
            // Conversion needs to be done in a loop in order for it to be successful.
            bool conversionSuccess = true;

            // Retries until ConvertToPlaceholder returns true or the attempts run out, and
            // returns the result of the last attempt.
            int attemptsLeft = 3;
            do
            {
                conversionSuccess = ConvertToPlaceholder(markInSync, logger);
            }
            while (conversionSuccess == false && --attemptsLeft > 0);

            return conversionSuccess;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
