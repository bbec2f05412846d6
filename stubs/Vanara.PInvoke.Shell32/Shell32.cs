// Stand-in for the Vanara.PInvoke.Shell32 package (not served by any registry here): the shell32 members and
// Explorer COM interfaces that the drive calls, declared from the Windows API documentation (shobjidl_core.h,
// shlobj_core.h): real GUIDs and method order. They run only on Windows.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Vanara.Collections;

namespace Vanara.PInvoke
{
    public static class Shell32
    {
        public enum EXPCMDSTATE : uint
        {
            ECS_ENABLED = 0,
            ECS_DISABLED = 1,
            ECS_HIDDEN = 2,
            ECS_CHECKBOX = 4,
            ECS_CHECKED = 8,
            ECS_RADIOCHECK = 0x10,
        }

        [Flags]
        public enum EXPCMDFLAGS : uint
        {
            ECF_DEFAULT = 0,
            ECF_HASSUBCOMMANDS = 1,
            ECF_HASSPLITBUTTON = 2,
            ECF_HIDELABEL = 4,
            ECF_ISSEPARATOR = 8,
            ECF_HASLUASHIELD = 0x10,
            ECF_SEPARATORBEFORE = 0x20,
            ECF_SEPARATORAFTER = 0x40,
            ECF_ISDROPDOWN = 0x80,
            ECF_TOGGLEABLE = 0x100,
            ECF_AUTOMENUICONS = 0x200,
        }

        [Flags]
        public enum SFGAO : uint
        {
            SFGAO_CANCOPY = 0x1,
            SFGAO_CANMOVE = 0x2,
            SFGAO_CANLINK = 0x4,
            SFGAO_STORAGE = 0x8,
            SFGAO_FILESYSTEM = 0x40000000,
            SFGAO_FOLDER = 0x20000000,
        }

        public enum SIGDN : uint
        {
            SIGDN_NORMALDISPLAY = 0,
            SIGDN_PARENTRELATIVEPARSING = 0x80018001,
            SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
            SIGDN_PARENTRELATIVEEDITING = 0x80031001,
            SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
            SIGDN_FILESYSPATH = 0x80058000,
            SIGDN_URL = 0x80068000,
        }

        public enum SICHINTF : uint
        {
            SICHINT_DISPLAY = 0,
            SICHINT_ALLFIELDS = 0x80000000,
            SICHINT_CANONICAL = 0x10000000,
        }

        [Flags]
        public enum SHCNE : uint
        {
            SHCNE_RENAMEITEM = 0x00000001,
            SHCNE_CREATE = 0x00000002,
            SHCNE_DELETE = 0x00000004,
            SHCNE_MKDIR = 0x00000008,
            SHCNE_RMDIR = 0x00000010,
            SHCNE_ATTRIBUTES = 0x00000800,
            SHCNE_UPDATEDIR = 0x00001000,
            SHCNE_UPDATEITEM = 0x00002000,
            SHCNE_ASSOCCHANGED = 0x08000000,
        }

        [Flags]
        public enum SHCNF : uint
        {
            SHCNF_IDLIST = 0x0000,
            SHCNF_PATHA = 0x0001,
            SHCNF_PRINTERA = 0x0002,
            SHCNF_DWORD = 0x0003,
            SHCNF_PATHW = 0x0005,
            SHCNF_PRINTERW = 0x0006,
            SHCNF_FLUSH = 0x1000,
            SHCNF_FLUSHNOWAIT = 0x3000,
        }

        /// <summary>Notifies the shell of an event (here: an item whose state changed).</summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern void SHChangeNotify(SHCNE wEventId, SHCNF uFlags, [MarshalAs(UnmanagedType.LPWStr)] string dwItem1, [Optional, MarshalAs(UnmanagedType.LPWStr)] string dwItem2);

        [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellItem
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object BindToHandler(IBindCtx pbc, in Guid bhid, in Guid riid);
            IShellItem GetParent();
            [return: MarshalAs(UnmanagedType.LPWStr)]
            string GetDisplayName(SIGDN sigdnName);
            SFGAO GetAttributes(SFGAO sfgaoMask);
            int Compare(IShellItem psi, SICHINTF hint);
        }

        [ComImport, Guid("b63ea76d-1f85-456f-a19c-48159efa858b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellItemArray
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object BindToHandler(IBindCtx pbc, in Guid bhid, in Guid riid);
            [return: MarshalAs(UnmanagedType.Interface)]
            object GetPropertyStore(int flags, in Guid riid);
            [return: MarshalAs(UnmanagedType.Interface)]
            object GetPropertyDescriptionList(IntPtr keyType, in Guid riid);
            SFGAO GetAttributes(int AttribFlags, SFGAO sfgaoMask);
            uint GetCount();
            IShellItem GetItemAt(uint dwIndex);
            [return: MarshalAs(UnmanagedType.Interface)]
            object EnumItems();
        }

        [ComImport, Guid("a08ce4d0-fa25-44ab-b57c-c7b1c323e0b9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IExplorerCommand
        {
            [PreserveSig] HRESULT GetTitle([In, Optional] IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
            [PreserveSig] HRESULT GetIcon([In, Optional] IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszIcon);
            [PreserveSig] HRESULT GetToolTip([In, Optional] IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszInfotip);
            [PreserveSig] HRESULT GetCanonicalName(out Guid pguidCommandName);
            [PreserveSig] HRESULT GetState([In, Optional] IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.Bool)] bool fOkToBeSlow, out EXPCMDSTATE pCmdState);
            [PreserveSig] HRESULT Invoke([In, Optional] IShellItemArray psiItemArray, [In, Optional] IBindCtx pbc);
            [PreserveSig] HRESULT GetFlags(out EXPCMDFLAGS pFlags);
            [PreserveSig] HRESULT EnumSubCommands(out IEnumExplorerCommand ppEnum);
        }

        [ComImport, Guid("a88826f8-186f-4987-aade-ea0cef8fbfe8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IEnumExplorerCommand : ICOMEnum<IExplorerCommand>
        {
            [PreserveSig] HRESULT Next(uint celt, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IExplorerCommand[] pUICommand, out uint pceltFetched);
            [PreserveSig] HRESULT Skip(uint celt);
            void Reset();
            IEnumExplorerCommand Clone();
        }
    }
}
