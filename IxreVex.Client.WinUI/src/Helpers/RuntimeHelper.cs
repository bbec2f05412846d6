using System.Runtime.InteropServices;
using System.Text;

namespace IxreVex.Client.WinUI.Helpers;

/// <summary>
/// Whether the process runs with a package identity (installed from the MSIX).
/// </summary>
public static class RuntimeHelper
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder? packageFullName);

    // APPMODEL_ERROR_NO_PACKAGE (15700) when the process has no package identity.
    public static bool IsMSIX
    {
        get
        {
            var length = 0;
            return GetCurrentPackageFullName(ref length, null) != 15700L;
        }
    }
}
