/*
 * Holds the parent folder setting for log files, empty by default.
 */
namespace IxreVex.Client.Common.Configuration;

public class LogFilesFolder
{
    public string ParentFolder { get; set; } = string.Empty;
}
