// Stand-in for the CredentialManagement package (no registry serves it): a generic Windows
// credential read, written and deleted through advapi32's CredReadW, CredWriteW and CredDeleteW.
// It runs only on Windows; the password is stored as a UTF-16 blob.
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace CredentialManagement;

public enum PersistanceType : uint
{
    Session = 1,
    LocalComputer = 2,
    Enterprise = 3
}

public class Credential
{
    private const uint CredTypeGeneric = 1;

    public string Target { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public PersistanceType PersistanceType { get; set; } = PersistanceType.LocalComputer;

    public bool Save()
    {
        var blob = Encoding.Unicode.GetBytes(Password ?? string.Empty);
        var blobPointer = Marshal.AllocCoTaskMem(Math.Max(blob.Length, 1));
        try
        {
            Marshal.Copy(blob, 0, blobPointer, blob.Length);
            var native = new NativeCredential
            {
                Type = CredTypeGeneric,
                TargetName = Target,
                UserName = Username,
                CredentialBlobSize = (uint)blob.Length,
                CredentialBlob = blobPointer,
                Persist = (uint)PersistanceType
            };
            if (!CredWrite(ref native, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return true;
        }
        finally
        {
            Marshal.FreeCoTaskMem(blobPointer);
        }
    }

    public bool Load()
    {
        if (!CredRead(Target, CredTypeGeneric, 0, out var pointer))
        {
            return false;
        }
        try
        {
            var native = Marshal.PtrToStructure<NativeCredential>(pointer);
            Username = native.UserName;
            Password = native.CredentialBlobSize == 0
                ? string.Empty
                : Marshal.PtrToStringUni(native.CredentialBlob, (int)native.CredentialBlobSize / 2);
            PersistanceType = (PersistanceType)native.Persist;
            return true;
        }
        finally
        {
            CredFree(pointer);
        }
    }

    /// <summary>False when nothing was deleted (ERROR_NOT_FOUND when nothing is stored), as Load reports a miss.</summary>
    public bool Delete() => CredDelete(Target, CredTypeGeneric, 0);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NativeCredential
    {
        public uint Flags;
        public uint Type;
        public string TargetName;
        public string Comment;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
        public uint CredentialBlobSize;
        public IntPtr CredentialBlob;
        public uint Persist;
        public uint AttributeCount;
        public IntPtr Attributes;
        public string TargetAlias;
        public string UserName;
    }

    [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredWrite(ref NativeCredential credential, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredRead(string target, uint type, uint flags, out IntPtr credential);

    [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredDelete(string target, uint type, uint flags);

    [DllImport("advapi32.dll")]
    private static extern void CredFree(IntPtr buffer);
}
