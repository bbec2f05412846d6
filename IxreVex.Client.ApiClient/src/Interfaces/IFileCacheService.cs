/*
 * Declares the file cache operations: downloading a file with an optional progress callback and
 * cancellation, uploading metadata and file content, and renaming, deleting, moving and locking or
 * unlocking files, each of these last four described by a PutClientJournalDto. Like the gateway
 * contract, every method takes the domain on each call.
 */
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;

namespace IxreVex.Client.ApiClient.Interfaces
{
    public interface IFileCacheService
    {
        Task<string> GetFileAsync(string shareId, string virtualFileId, string domain, Action<int> progressCallback = null, CancellationToken cancellationToken = default);
        Task<UploadClientJournalResponse> UploadFileMetadata(PutClientJournalDto body, string domain);
        Task<HttpResponseMessage> RenameFileAsync(PutClientJournalDto dto, string domain);
        Task<IxreVex.Client.Common.Models.DTOs.VirtualFileDto> UploadFileContentAsync(string filePath, long size, string uploadUrl, string domain, CancellationToken cancellationToken = default, string? originalFilePath = "");
        Task<HttpResponseMessage> DeleteFileAsync(PutClientJournalDto dto, string domain);
        Task<HttpResponseMessage> MoveFileAsync(PutClientJournalDto dto, string domain);
        Task<bool> LockOrUnlockFileAsync(PutClientJournalDto dto, string domain);
    }
}
