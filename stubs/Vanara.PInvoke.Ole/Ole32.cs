// Stand-in for the Vanara.PInvoke.Ole package (not served by any registry here): the ole32 members and COM
// interfaces that the drive uses, declared from the Windows API documentation (unknwn.h, ocidl.h, combaseapi.h):
// real GUIDs and method order. They run only on Windows.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class Ole32
    {
        public static readonly Guid IID_IUnknown = new("00000000-0000-0000-C000-000000000046");

        [Flags]
        public enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_REMOTE_SERVER = 0x10,
        }

        [Flags]
        public enum REGCLS : uint
        {
            REGCLS_SINGLEUSE = 0,
            REGCLS_MULTIPLEUSE = 1,
            REGCLS_MULTI_SEPARATE = 2,
            REGCLS_SUSPENDED = 4,
            REGCLS_SURROGATE = 8,
        }

        [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IClassFactory
        {
            [PreserveSig] HRESULT CreateInstance([In, MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, in Guid riid, [MarshalAs(UnmanagedType.IUnknown, IidParameterIndex = 1)] out object ppvObject);
            [PreserveSig] HRESULT LockServer([MarshalAs(UnmanagedType.Bool)] bool fLock);
        }

        [ComImport, Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IObjectWithSite
        {
            [PreserveSig] HRESULT SetSite([In, MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);
            [PreserveSig] HRESULT GetSite(in Guid riid, [MarshalAs(UnmanagedType.IUnknown, IidParameterIndex = 0)] out object ppvSite);
        }

        /// <summary>Registers a class object with OLE so other applications (Explorer) can connect to it.</summary>
        [DllImport("ole32.dll", ExactSpelling = true)]
        public static extern HRESULT CoRegisterClassObject(in Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, CLSCTX dwClsContext, REGCLS flags, out uint lpdwRegister);

        /// <summary>Removes a class object registered with CoRegisterClassObject.</summary>
        [DllImport("ole32.dll", ExactSpelling = true)]
        public static extern HRESULT CoRevokeClassObject(uint dwRegister);
    }
}
