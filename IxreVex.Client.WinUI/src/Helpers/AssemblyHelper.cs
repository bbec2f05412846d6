/*
 * Reads identity data from the executing assembly. One method returns the value of the first
 * GuidAttribute found, or an empty string if there is none. The other returns the assembly version
 * as a string, falling back to "1.0.0" when no version is set.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace IxreVex.Client.WinUI.Helpers
{
    internal class AssemblyHelper
    {
        public static string GetAssemblyGUID()
        {
            var _assemblyGUID = "";

            foreach (var attrib in Assembly.GetExecutingAssembly().GetCustomAttributes(true))
            {
                if (attrib is GuidAttribute guidAttrib)
                {
                    _assemblyGUID = guidAttrib.Value;
                    // Stops at the first GuidAttribute, so later matches are ignored.
                    break;
                }
            }

            return _assemblyGUID;
        }

        public static string GetProductVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0";
        }
    }
}
