/*
 * Background service that callers start and stop, with no other members.
 */
namespace IxreVex.Client.WinUI.Interfaces;

public interface ILocalScanningForUploadFilesAndFoldersBackgroundService
{
    void Start();

    void Stop();
}
