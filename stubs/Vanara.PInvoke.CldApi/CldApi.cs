// Stand-in for the Vanara.PInvoke.CldApi package (not served by any registry here): the Cloud Files API
// (cldapi.dll) members that the drive calls, declared from the Windows API documentation (cfapi.h).
// On Windows these do the real calls; they run only on Windows.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using static Vanara.PInvoke.Kernel32;

namespace Vanara.PInvoke
{
    public static class CldApi
    {
        private const string Lib = "cldapi.dll";

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_CONNECTION_KEY { public long Internal; }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_TRANSFER_KEY { public long Internal; }

        public enum CF_CALLBACK_TYPE : uint
        {
            CF_CALLBACK_TYPE_FETCH_DATA = 0,
            CF_CALLBACK_TYPE_VALIDATE_DATA = 1,
            CF_CALLBACK_TYPE_CANCEL_FETCH_DATA = 2,
            CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS = 3,
            CF_CALLBACK_TYPE_CANCEL_FETCH_PLACEHOLDERS = 4,
            CF_CALLBACK_TYPE_NOTIFY_FILE_OPEN_COMPLETION = 5,
            CF_CALLBACK_TYPE_NOTIFY_FILE_CLOSE_COMPLETION = 6,
            CF_CALLBACK_TYPE_NOTIFY_DEHYDRATE = 7,
            CF_CALLBACK_TYPE_NOTIFY_DEHYDRATE_COMPLETION = 8,
            CF_CALLBACK_TYPE_NOTIFY_DELETE = 9,
            CF_CALLBACK_TYPE_NOTIFY_DELETE_COMPLETION = 10,
            CF_CALLBACK_TYPE_NOTIFY_RENAME = 11,
            CF_CALLBACK_TYPE_NOTIFY_RENAME_COMPLETION = 12,
            CF_CALLBACK_TYPE_NONE = 0xffffffff,
        }

        [Flags]
        public enum CF_CALLBACK_CANCEL_FLAGS : uint
        {
            CF_CALLBACK_CANCEL_FLAG_NONE = 0,
            CF_CALLBACK_CANCEL_FLAG_IO_TIMEOUT = 1,
            CF_CALLBACK_CANCEL_FLAG_IO_ABORTED = 2,
        }

        [Flags]
        public enum CF_CONNECT_FLAGS : uint
        {
            CF_CONNECT_FLAG_NONE = 0,
            CF_CONNECT_FLAG_REQUIRE_PROCESS_INFO = 2,
            CF_CONNECT_FLAG_REQUIRE_FULL_FILE_PATH = 4,
            CF_CONNECT_FLAG_BLOCK_SELF_IMPLICIT_HYDRATION = 8,
        }

        [Flags]
        public enum CF_CONVERT_FLAGS : uint
        {
            CF_CONVERT_FLAG_NONE = 0,
            CF_CONVERT_FLAG_MARK_IN_SYNC = 1,
            CF_CONVERT_FLAG_DEHYDRATE = 2,
            CF_CONVERT_FLAG_ENABLE_ON_DEMAND_POPULATION = 4,
            CF_CONVERT_FLAG_ALWAYS_FULL = 8,
            CF_CONVERT_FLAG_FORCE_CONVERT_TO_CLOUD_FILE = 0x10,
        }

        [Flags]
        public enum CF_CREATE_FLAGS : uint { CF_CREATE_FLAG_NONE = 0, CF_CREATE_FLAG_STOP_ON_ERROR = 1 }

        [Flags]
        public enum CF_DEHYDRATE_FLAGS : uint { CF_DEHYDRATE_FLAG_NONE = 0, CF_DEHYDRATE_FLAG_BACKGROUND = 1 }

        [Flags]
        public enum CF_HYDRATE_FLAGS : uint { CF_HYDRATE_FLAG_NONE = 0 }

        [Flags]
        public enum CF_SET_PIN_FLAGS : uint
        {
            CF_SET_PIN_FLAG_NONE = 0,
            CF_SET_PIN_FLAG_RECURSE = 1,
            CF_SET_PIN_FLAG_RECURSE_ONLY = 2,
            CF_SET_PIN_FLAG_RECURSE_STOP_ON_ERROR = 4,
        }

        [Flags]
        public enum CF_SET_IN_SYNC_FLAGS : uint { CF_SET_IN_SYNC_FLAG_NONE = 0 }

        [Flags]
        public enum CF_UPDATE_FLAGS : uint
        {
            CF_UPDATE_FLAG_NONE = 0,
            CF_UPDATE_FLAG_VERIFY_IN_SYNC = 1,
            CF_UPDATE_FLAG_MARK_IN_SYNC = 2,
            CF_UPDATE_FLAG_DEHYDRATE = 4,
            CF_UPDATE_FLAG_ENABLE_ON_DEMAND_POPULATION = 8,
            CF_UPDATE_FLAG_DISABLE_ON_DEMAND_POPULATION = 0x10,
            CF_UPDATE_FLAG_REMOVE_FILE_IDENTITY = 0x20,
            CF_UPDATE_FLAG_CLEAR_IN_SYNC = 0x40,
        }

        [Flags]
        public enum CF_OPEN_FILE_FLAGS : uint
        {
            CF_OPEN_FILE_FLAG_NONE = 0,
            CF_OPEN_FILE_FLAG_EXCLUSIVE = 1,
            CF_OPEN_FILE_FLAG_WRITE_ACCESS = 2,
            CF_OPEN_FILE_FLAG_DELETE_ACCESS = 4,
            CF_OPEN_FILE_FLAG_FOREGROUND = 8,
        }

        public enum CF_IN_SYNC_STATE : uint { CF_IN_SYNC_STATE_NOT_IN_SYNC = 0, CF_IN_SYNC_STATE_IN_SYNC = 1 }

        public enum CF_PIN_STATE : uint
        {
            CF_PIN_STATE_UNSPECIFIED = 0,
            CF_PIN_STATE_PINNED = 1,
            CF_PIN_STATE_UNPINNED = 2,
            CF_PIN_STATE_EXCLUDED = 3,
            CF_PIN_STATE_INHERIT = 4,
        }

        [Flags]
        public enum CF_PLACEHOLDER_STATE : uint
        {
            CF_PLACEHOLDER_STATE_NO_STATES = 0,
            CF_PLACEHOLDER_STATE_PLACEHOLDER = 1,
            CF_PLACEHOLDER_STATE_SYNC_ROOT = 2,
            CF_PLACEHOLDER_STATE_ESSENTIAL_PROP_PRESENT = 4,
            CF_PLACEHOLDER_STATE_IN_SYNC = 8,
            CF_PLACEHOLDER_STATE_PARTIAL = 0x10,
            CF_PLACEHOLDER_STATE_PARTIALLY_ON_DISK = 0x20,
            CF_PLACEHOLDER_STATE_INVALID = 0xffffffff,
        }

        [Flags]
        public enum CF_PLACEHOLDER_CREATE_FLAGS : uint
        {
            CF_PLACEHOLDER_CREATE_FLAG_NONE = 0,
            CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION = 1,
            CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC = 2,
            CF_PLACEHOLDER_CREATE_FLAG_SUPERSEDE = 4,
            CF_PLACEHOLDER_CREATE_FLAG_ALWAYS_FULL = 8,
        }

        public enum CF_PLACEHOLDER_INFO_CLASS : uint { CF_PLACEHOLDER_INFO_BASIC = 0, CF_PLACEHOLDER_INFO_STANDARD = 1 }

        public enum CF_OPERATION_TYPE : uint
        {
            CF_OPERATION_TYPE_TRANSFER_DATA = 0,
            CF_OPERATION_TYPE_RETRIEVE_DATA = 1,
            CF_OPERATION_TYPE_ACK_DATA = 2,
            CF_OPERATION_TYPE_RESTART_HYDRATION = 3,
            CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS = 4,
            CF_OPERATION_TYPE_ACK_DEHYDRATE = 5,
            CF_OPERATION_TYPE_ACK_DELETE = 6,
            CF_OPERATION_TYPE_ACK_RENAME = 7,
        }

        [Flags]
        public enum CF_OPERATION_TRANSFER_DATA_FLAGS : uint { CF_OPERATION_TRANSFER_DATA_FLAG_NONE = 0 }

        [Flags]
        public enum CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS : uint
        {
            CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_NONE = 0,
            CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_STOP_ON_ERROR = 1,
            CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION = 2,
        }

        [Flags]
        public enum CF_OPERATION_ACK_DELETE_FLAGS : uint { CF_OPERATION_ACK_DELETE_FLAG_NONE = 0 }

        [Flags]
        public enum CF_OPERATION_ACK_RENAME_FLAGS : uint { CF_OPERATION_ACK_RENAME_FLAG_NONE = 0 }

        public enum CF_SYNC_PROVIDER_STATUS : uint
        {
            CF_PROVIDER_STATUS_DISCONNECTED = 0,
            CF_PROVIDER_STATUS_IDLE = 1,
            CF_PROVIDER_STATUS_POPULATE_NAMESPACE = 2,
            CF_PROVIDER_STATUS_POPULATE_METADATA = 4,
            CF_PROVIDER_STATUS_POPULATE_CONTENT = 8,
            CF_PROVIDER_STATUS_SYNC_INCREMENTAL = 0x10,
            CF_PROVIDER_STATUS_SYNC_FULL = 0x20,
            CF_PROVIDER_STATUS_CONNECTIVITY_LOST = 0x40,
            CF_PROVIDER_STATUS_CLEAR_FLAGS = 0x80000000,
            CF_PROVIDER_STATUS_TERMINATED = 0xC0000001,
            CF_PROVIDER_STATUS_ERROR = 0xC0000002,
        }

        /// <summary>CF_CALLBACK_INFO: what a callback is about. Pointers are kept raw so the struct stays blittable.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CF_CALLBACK_INFO
        {
            public uint StructSize;
            public CF_CONNECTION_KEY ConnectionKey;
            public IntPtr CallbackContext;
            public IntPtr VolumeGuidNamePtr;
            public IntPtr VolumeDosNamePtr;
            public uint VolumeSerialNumber;
            public long SyncRootFileId;
            public IntPtr SyncRootIdentity;
            public uint SyncRootIdentityLength;
            public long FileId;
            public long FileSize;
            public IntPtr FileIdentity;
            public uint FileIdentityLength;
            public IntPtr NormalizedPathPtr;
            public CF_TRANSFER_KEY TransferKey;
            public byte PriorityHint;
            public IntPtr CorrelationVector;
            public IntPtr ProcessInfo;
            public long RequestKey;

            public readonly string NormalizedPath => Marshal.PtrToStringUni(NormalizedPathPtr);
        }

        /// <summary>CF_CALLBACK_PARAMETERS: ParamSize followed by a union of per-callback structs.</summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct CF_CALLBACK_PARAMETERS
        {
            [FieldOffset(0)] public uint ParamSize;
            [FieldOffset(8)] public CANCEL Cancel;
            [FieldOffset(8)] public FETCHDATA FetchData;
            [FieldOffset(8)] public RENAME Rename;

            [StructLayout(LayoutKind.Sequential)]
            public struct CANCEL
            {
                public CF_CALLBACK_CANCEL_FLAGS Flags;
                public long FileOffset;
                public long Length;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct FETCHDATA
            {
                public uint Flags;
                public long RequiredFileOffset;
                public long RequiredLength;
                public long OptionalFileOffset;
                public long OptionalLength;
                public long LastDehydrationTime;
                public uint LastDehydrationReason;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct RENAME
            {
                public uint Flags;
                public IntPtr TargetPathPtr;

                public readonly string TargetPath => Marshal.PtrToStringUni(TargetPathPtr);
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void CF_CALLBACK(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters);

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_CALLBACK_REGISTRATION
        {
            public CF_CALLBACK_TYPE Type;
            public CF_CALLBACK Callback;

            public static readonly CF_CALLBACK_REGISTRATION CF_CALLBACK_REGISTRATION_END =
                new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NONE };
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_OPERATION_INFO
        {
            public uint StructSize;
            public CF_OPERATION_TYPE Type;
            public CF_CONNECTION_KEY ConnectionKey;
            public CF_TRANSFER_KEY TransferKey;
            public IntPtr CorrelationVector;
            public IntPtr SyncStatus;
            public long RequestKey;
        }

        /// <summary>CF_OPERATION_PARAMETERS: ParamSize followed by a union of per-operation structs.</summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct CF_OPERATION_PARAMETERS
        {
            private const int UnionOffset = 8;

            [FieldOffset(0)] public uint ParamSize;
            [FieldOffset(UnionOffset)] public TRANSFERDATA TransferData;
            [FieldOffset(UnionOffset)] public TRANSFERPLACEHOLDERS TransferPlaceholders;
            [FieldOffset(UnionOffset)] public ACKRENAME AckRename;
            [FieldOffset(UnionOffset)] public ACKDELETE AckDelete;

            /// <summary>Builds the parameters for one operation; ParamSize covers the header and that operation's struct.</summary>
            public static CF_OPERATION_PARAMETERS Create<T>(T paramStruct = default) where T : struct
            {
                var p = new CF_OPERATION_PARAMETERS { ParamSize = (uint)(UnionOffset + Marshal.SizeOf<T>()) };
                switch (paramStruct)
                {
                    case TRANSFERDATA d: p.TransferData = d; break;
                    case TRANSFERPLACEHOLDERS d: p.TransferPlaceholders = d; break;
                    case ACKRENAME d: p.AckRename = d; break;
                    case ACKDELETE d: p.AckDelete = d; break;
                    default: throw new ArgumentException("Unsupported operation parameter type.", nameof(paramStruct));
                }
                return p;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct TRANSFERDATA
            {
                public CF_OPERATION_TRANSFER_DATA_FLAGS Flags;
                public NTStatus CompletionStatus;
                public IntPtr Buffer;
                public long Offset;
                public long Length;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct TRANSFERPLACEHOLDERS
            {
                public CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS Flags;
                public NTStatus CompletionStatus;
                public long PlaceholderTotalCount;
                public IntPtr PlaceholderArray;
                public uint PlaceholderCount;
                public uint EntriesProcessed;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct ACKRENAME
            {
                public CF_OPERATION_ACK_RENAME_FLAGS Flags;
                public NTStatus CompletionStatus;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct ACKDELETE
            {
                public CF_OPERATION_ACK_DELETE_FLAGS Flags;
                public NTStatus CompletionStatus;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_FS_METADATA
        {
            public FILE_BASIC_INFO BasicInfo;
            public long FileSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CF_PLACEHOLDER_CREATE_INFO
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string RelativeFileName;
            public CF_FS_METADATA FsMetadata;
            public IntPtr FileIdentity;
            public uint FileIdentityLength;
            public CF_PLACEHOLDER_CREATE_FLAGS Flags;
            public HRESULT Result;
            public long CreateUsn;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_PLACEHOLDER_STANDARD_INFO
        {
            public long OnDiskDataSize;
            public long ValidatedDataSize;
            public long ModifiedDataSize;
            public long PropertiesSize;
            public CF_PIN_STATE PinState;
            public CF_IN_SYNC_STATE InSyncState;
            public long FileId;
            public long SyncRootFileId;
            public uint FileIdentityLength;
            public byte FileIdentity;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_PLACEHOLDER_BASIC_INFO
        {
            public CF_PIN_STATE PinState;
            public CF_IN_SYNC_STATE InSyncState;
            public long FileId;
            public long SyncRootFileId;
            public uint FileIdentityLength;
            public byte FileIdentity;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CF_PROCESS_INFO
        {
            public uint StructSize;
            public uint ProcessId;
            [MarshalAs(UnmanagedType.LPWStr)] public string ImagePath;
            [MarshalAs(UnmanagedType.LPWStr)] public string PackageName;
            [MarshalAs(UnmanagedType.LPWStr)] public string ApplicationId;
            [MarshalAs(UnmanagedType.LPWStr)] public string CommandLine;
            public uint SessionId;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_FILE_RANGE
        {
            public long StartingOffset;
            public long Length;
        }

        /// <summary>A protected handle from CfOpenFileWithOplock, closed with CfCloseHandle.</summary>
        public class SafeHCFFILE : SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeHCFFILE() : base(true) { }
            protected override bool ReleaseHandle() { CfCloseHandle(handle); return true; }
        }

        [DllImport(Lib, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern HRESULT CfConnectSyncRoot(string SyncRootPath, [In] CF_CALLBACK_REGISTRATION[] CallbackTable, IntPtr CallbackContext, CF_CONNECT_FLAGS ConnectFlags, out CF_CONNECTION_KEY ConnectionKey);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfDisconnectSyncRoot(CF_CONNECTION_KEY ConnectionKey);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfUpdateSyncProviderStatus(CF_CONNECTION_KEY ConnectionKey, CF_SYNC_PROVIDER_STATUS ProviderStatus);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfExecute(in CF_OPERATION_INFO OpInfo, ref CF_OPERATION_PARAMETERS OpParams);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfReportProviderProgress(CF_CONNECTION_KEY ConnectionKey, CF_TRANSFER_KEY TransferKey, long ProviderProgressTotal, long ProviderProgressCompleted);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfGetPlaceholderInfo(HFILE FileHandle, CF_PLACEHOLDER_INFO_CLASS InfoClass, IntPtr InfoBuffer, uint InfoBufferLength, out uint ReturnedLength);

        [DllImport(Lib, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern CF_PLACEHOLDER_STATE CfGetPlaceholderStateFromFindData(in WIN32_FIND_DATA FindData);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfConvertToPlaceholder(HFILE FileHandle, IntPtr FileIdentity, uint FileIdentityLength, CF_CONVERT_FLAGS ConvertFlags, out long ConvertUsn, IntPtr Overlapped);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfUpdatePlaceholder(HFILE FileHandle, IntPtr FsMetadata, IntPtr FileIdentity, uint FileIdentityLength, [In] CF_FILE_RANGE[] DehydrateRangeArray, uint DehydrateRangeCount, CF_UPDATE_FLAGS UpdateFlags, ref long UpdateUsn, IntPtr Overlapped);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfHydratePlaceholder(HFILE FileHandle, long StartingOffset, long Length, CF_HYDRATE_FLAGS HydrateFlags, IntPtr Overlapped);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfDehydratePlaceholder(HFILE FileHandle, long StartingOffset, long Length, CF_DEHYDRATE_FLAGS DehydrateFlags, IntPtr Overlapped);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfSetPinState(HFILE FileHandle, CF_PIN_STATE PinState, CF_SET_PIN_FLAGS PinFlags, IntPtr Overlapped);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern HRESULT CfSetInSyncState(HFILE FileHandle, CF_IN_SYNC_STATE InSyncState, CF_SET_IN_SYNC_FLAGS InSyncFlags, IntPtr InSyncUsn);

        [DllImport(Lib, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern HRESULT CfCreatePlaceholders(string BaseDirectoryPath, [In, Out] CF_PLACEHOLDER_CREATE_INFO[] PlaceholderArray, uint PlaceholderCount, CF_CREATE_FLAGS CreateFlags, out uint EntriesProcessed);

        [DllImport(Lib, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern HRESULT CfOpenFileWithOplock(string FilePath, CF_OPEN_FILE_FLAGS Flags, out SafeHCFFILE ProtectedHandle);

        [DllImport(Lib, ExactSpelling = true)]
        public static extern void CfCloseHandle(IntPtr FileHandle);
    }
}
