/*
 * Holds the parent directory setting for the application settings file, empty by default.
 */
namespace IxreVex.Client.Common.Configuration;

public class AppSettingsFile
{
    public string ParentDirectory { get; set; } = string.Empty;
}
