/*
 * Declares closing of Office processes that have a given file open.
 */
namespace IxreVex.Client.Common.Interfaces;
public interface IWindowsProcessHandlerService
{
    public void KillActiveOfficeProcessWithOpenedFilePath(string filePath);
}
