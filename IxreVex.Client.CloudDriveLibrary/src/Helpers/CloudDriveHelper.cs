/*
 * Builds the structures a Cloud Files sync provider passes to CldApi and reads placeholder info
 * back through a file handle. CreateOperationInfo echoes a callback's keys, and
 * CreatePlaceholderInfo turns a Placeholder model into creation info, calling CreateFileBasicInfo,
 * which clamps every file time through ClampToMinFileTime. GetSyncRootID forms the per-user sync
 * root id. The methods share no state. The identity buffer allocated in CreatePlaceholderInfo is
 * not freed here, so whoever receives the struct owns it.
 */
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Vanara.Extensions;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;
using static Vanara.PInvoke.Kernel32;

namespace IxreVex.Client.CloudDriveLibrary.Helpers
{
    public static class CloudDriveHelper
    {
        const string _registryNamePrefix = "IxreVexCloud";
        /// <summary>
        /// Copies the connection, transfer and request keys and the correlation vector from the
        /// callback, so the operation is tied to that exact request.
        /// </summary>
        public static CF_OPERATION_INFO CreateOperationInfo(in CF_CALLBACK_INFO CallbackInfo, CF_OPERATION_TYPE OperationType)
        {
            var operationInfo = new CF_OPERATION_INFO
            {
                Type = OperationType,
                ConnectionKey = CallbackInfo.ConnectionKey,
                TransferKey = CallbackInfo.TransferKey,
                CorrelationVector = CallbackInfo.CorrelationVector,
                RequestKey = CallbackInfo.RequestKey,
            };
            // StructSize is set only after the struct is fully built, using the marshaled
            // (unmanaged) size of the struct itself.
            operationInfo.StructSize = (uint)Marshal.SizeOf(operationInfo);
            return operationInfo;
        }

        public static CF_PLACEHOLDER_CREATE_INFO CreatePlaceholderInfo(Placeholder placeholder)
        {
            // The identity length is in bytes, so an Id of "abc" gives (3 + 1) * 2 = 8. The flags
            // create the placeholder already marked in sync, with on-demand population disabled.
            return new CF_PLACEHOLDER_CREATE_INFO
            {
                FileIdentity = Marshal.StringToCoTaskMemUni(placeholder.Id),
                FileIdentityLength = (uint)((placeholder.Id.Length + 1) * 2), // plus the null terminator (at 2 bytes/char),
                RelativeFileName = placeholder.RelativeFileName.TrimEnd().TrimStart(), // Windows does not accept path with spaces at the end or at the beginning on the name of the folder/file.
                FsMetadata = new CF_FS_METADATA
                {
                    FileSize = placeholder.FileSize,
                    BasicInfo = CreateFileBasicInfo(placeholder),
                },
                Flags = CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION | CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC,
            };
        }

        /// <summary>
        /// ChangeTime is filled from LastWriteTime, not from a separate value.
        /// </summary>
        public static FILE_BASIC_INFO CreateFileBasicInfo(Placeholder placeholder)
        {
            return new FILE_BASIC_INFO
            {
                FileAttributes = placeholder.FileAttributes,
                CreationTime = ClampToMinFileTime(placeholder.CreationTime).ToFileTimeStruct(),
                LastWriteTime = ClampToMinFileTime(placeholder.LastWriteTime).ToFileTimeStruct(),
                LastAccessTime = ClampToMinFileTime(placeholder.LastAccessTime).ToFileTimeStruct(),
                ChangeTime = ClampToMinFileTime(placeholder.LastWriteTime).ToFileTimeStruct()
            };
        }

        /// <summary>
        /// FILETIME counts from 1601-01-01 UTC, so any earlier date is raised to that minimum. For
        /// example, DateTime.MinValue (year 1, Unspecified) is first marked Utc, compares below
        /// 1601, and returns 1601-01-01 UTC. Local and Utc kinds are kept as they are.
        /// </summary>
        private static DateTime ClampToMinFileTime(DateTime dateTime)
        {
            var minFileDateTime = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Ensure DateTimeKind is Utc if it's Unspecified
            if (dateTime.Kind == DateTimeKind.Unspecified)
            {
                dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }

            return dateTime >= minFileDateTime ? dateTime : minFileDateTime;
        }

        /// <summary>
        /// Never throws. An invalid handle or any exception gives a default struct. The HRESULT is
        /// not checked; only a returned length above zero decides whether the 1024-byte buffer is
        /// read.
        /// </summary>
        public static CF_PLACEHOLDER_STANDARD_INFO GetPlaceholderInfoStandard(HFILE fileHandle)
        {
            if (fileHandle.IsInvalid)
                return new CF_PLACEHOLDER_STANDARD_INFO();

            try
            {
                CF_PLACEHOLDER_STANDARD_INFO standardInfo = new();

                using (SafeAllocCoTaskMem SafeMemUsnRecordv2 = new SafeAllocCoTaskMem(1024))
                // Call CfGetPlaceholderInfo
                {
                    Vanara.PInvoke.CldApi.CfGetPlaceholderInfo(
                        fileHandle,
                        CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_STANDARD,
                        SafeMemUsnRecordv2.DangerousGetHandle(),
                        1024,
                        out var returnedLength
                    );

                    // Marshal the returned data into the appropriate info structs if any data was returned
                    if (returnedLength > 0)
                    {
                        standardInfo = Marshal.PtrToStructure<CF_PLACEHOLDER_STANDARD_INFO>(SafeMemUsnRecordv2.DangerousGetHandle());
                    }
                    return standardInfo;
                }
            }
            catch (Exception)
            {
                return new CF_PLACEHOLDER_STANDARD_INFO();
            }
        }

        /// <summary>
        /// Unlike GetPlaceholderInfoStandard, throws on a null or invalid handle. A failed call or
        /// zero returned bytes yields a default struct, and exceptions from the call itself
        /// propagate.
        /// </summary>
        public static CF_PLACEHOLDER_BASIC_INFO GetPlaceholderInfoBasic(HFILE fileHandle)
        {
            ArgumentNullException.ThrowIfNull(fileHandle, nameof(fileHandle));

            if (fileHandle.IsInvalid)
            {
                throw new ArgumentException("The provided file handle is invalid.", nameof(fileHandle));
            }

            var basicInfo = new CF_PLACEHOLDER_BASIC_INFO();

            using (var safeMemory = new SafeAllocCoTaskMem(1024))
            {
                var result = Vanara.PInvoke.CldApi.CfGetPlaceholderInfo(
                    fileHandle,
                    CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_BASIC,
                    safeMemory.DangerousGetHandle(),
                    1024,
                    out var returnedLength
                );

                if (result.Succeeded && returnedLength > 0)
                {
                    // Marshal the returned data into the CF_PLACEHOLDER_BASIC_INFO struct
                    basicInfo = Marshal.PtrToStructure<CF_PLACEHOLDER_BASIC_INFO>(safeMemory.DangerousGetHandle());
                }

                return basicInfo;
            }
        }

        /// <summary>
        /// The format is "IxreVexCloud!&lt;user SID&gt;!&lt;provider id&gt;". The SID ties the root
        /// to the current Windows user, so two users get different ids for the same provider.
        /// </summary>
        public static string GetSyncRootID(CloudDriveContext context)
        {
            var sid = WindowsIdentity.GetCurrent().User.Value;	//Current machine user SID
            return $"{_registryNamePrefix}!{sid}!{context.CloudDriveConfig.ProviderId.ToString()}";
        }
    }
}
