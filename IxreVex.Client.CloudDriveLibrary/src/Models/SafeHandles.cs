using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;
using static Vanara.PInvoke.Kernel32;

namespace IxreVex.Client.CloudDriveLibrary.Models
{
    /// <summary>
    /// A block of CoTaskMem memory of the given size, freed on Dispose.
    /// </summary>
    public class SafeAllocCoTaskMem : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeAllocCoTaskMem(int size) : base(true) => SetHandle(Marshal.AllocCoTaskMem(size));

        protected override bool ReleaseHandle()
        {
            Marshal.FreeCoTaskMem(handle);
            return true;
        }
    }

    /// <summary>
    /// A file opened with CfOpenFileWithOplock. A failed open does not throw: IsInvalid tells.
    /// Converts to the protected handle itself, which the Cf* calls take (a Win32 handle from
    /// CfGetWin32HandleFromProtectedHandle would need CfReferenceProtectedHandle first).
    /// </summary>
    public class SafeOpenFileWithOplock : IDisposable
    {
        private readonly SafeHCFFILE _protectedHandle;

        public SafeOpenFileWithOplock(string fullPath, CF_OPEN_FILE_FLAGS flags)
        {
            var hr = CfOpenFileWithOplock(fullPath, flags, out _protectedHandle);
            if (hr.Failed)
            {
                _protectedHandle?.Dispose();
                _protectedHandle = null;
            }
        }

        public bool IsInvalid => _protectedHandle == null || _protectedHandle.IsInvalid;

        public static implicit operator HFILE(SafeOpenFileWithOplock file) =>
            file.IsInvalid ? HFILE.NULL : file._protectedHandle.DangerousGetHandle();

        public override string ToString() => IsInvalid ? "invalid" : _protectedHandle.DangerousGetHandle().ToString();

        public void Dispose() => _protectedHandle?.Dispose();
    }

    /// <summary>
    /// A file or folder opened (CreateFile, attributes and WRITE_DAC access) for the Cf* placeholder
    /// calls. A failed open gives an invalid handle.
    /// </summary>
    public class SafeCreateFileForCldApi : IDisposable
    {
        private readonly SafeHFILE _handle;

        public SafeCreateFileForCldApi(string fullPath, bool isDirectory)
        {
            _handle = CreateFile(fullPath,
                (Kernel32.FileAccess)(0x80 /*FILE_READ_ATTRIBUTES*/ | 0x40000 /*WRITE_DAC*/),
                System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete,
                null,
                System.IO.FileMode.Open,
                isDirectory ? FileFlagsAndAttributes.FILE_FLAG_BACKUP_SEMANTICS : FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL);
        }

        public static explicit operator HFILE(SafeCreateFileForCldApi file) => file._handle;

        public void Dispose() => _handle?.Dispose();
    }

    /// <summary>
    /// Placeholder create infos built by CloudDriveHelper.CreatePlaceholderInfo. Dispose frees each
    /// one's FileIdentity (and the native copy DangerousGetHandle made for CfExecute).
    /// </summary>
    public class SafePlaceHolderList : IEnumerable<CF_PLACEHOLDER_CREATE_INFO>, IDisposable
    {
        private readonly List<CF_PLACEHOLDER_CREATE_INFO> _items = new();
        private IntPtr _native;
        private int _nativeCount;

        public int Count => _items.Count;

        public void Add(CF_PLACEHOLDER_CREATE_INFO item) => _items.Add(item);

        public CF_PLACEHOLDER_CREATE_INFO[] ToArray() => _items.ToArray();

        /// <summary>
        /// A native array of the items (for TRANSFER_PLACEHOLDERS), valid until Dispose.
        /// </summary>
        public IntPtr DangerousGetHandle()
        {
            FreeNative();
            if (_items.Count == 0)
                return IntPtr.Zero;

            var size = Marshal.SizeOf<CF_PLACEHOLDER_CREATE_INFO>();
            _native = Marshal.AllocCoTaskMem(size * _items.Count);
            for (var i = 0; i < _items.Count; i++)
                Marshal.StructureToPtr(_items[i], _native + i * size, false);
            _nativeCount = _items.Count;
            return _native;
        }

        public IEnumerator<CF_PLACEHOLDER_CREATE_INFO> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            FreeNative();
            foreach (var item in _items)
                Marshal.FreeCoTaskMem(item.FileIdentity);
            _items.Clear();
        }

        private void FreeNative()
        {
            if (_native == IntPtr.Zero)
                return;

            var size = Marshal.SizeOf<CF_PLACEHOLDER_CREATE_INFO>();
            for (var i = 0; i < _nativeCount; i++)
                Marshal.DestroyStructure<CF_PLACEHOLDER_CREATE_INFO>(_native + i * size);
            Marshal.FreeCoTaskMem(_native);
            _native = IntPtr.Zero;
        }
    }
}
