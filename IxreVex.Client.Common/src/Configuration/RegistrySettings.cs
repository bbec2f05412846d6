/*
 * Holds registry-related settings: a startup run path, an entry name and an executable file name,
 * all empty by default.
 */
namespace IxreVex.Client.Common.Configuration;

public class RegistrySettings
{
    public string WindowsStartupRunPath { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string ExecutableBinaryFileName { get; set; } = string.Empty;
}
