/*
 * Builds the journal event a client sends for a local file or folder. It fills a virtual file
 * record from FileInfo metadata, tags the event with a fresh transmit id and picks Create or
 * Update from the internal name.
 */
using IxreVex.Client.Common.Enums.Files;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using System.IO;
using System.Text;

namespace IxreVex.Client.Common.Helpers;

public class ClientJournalEventUtility
{
    public static PutClientJournalDto PrepareDataForUpload(string? internalName, string shareId, string parentId, string deviceId, FileInfo fileInfo, string fileName = "")
    {
        // A path that exists as a directory gets size 0 and the Directory attribute; any other
        // path gets its file length and the Normal attribute, and reading Length throws if no such
        // file exists. The public name is fileName when given, else the on-disk name,
        // NFC-normalized either way; all times are UTC.
        VirtualFileDto file = new()
        {
            InternalName = internalName ?? string.Empty,
            ShareId = shareId,
            ParrentId = parentId,
            EndOfFile = Directory.Exists(fileInfo.FullName) ? 0 : fileInfo.Length,
            PublicName = string.IsNullOrEmpty(fileName) ? fileInfo.Name.Normalize(NormalizationForm.FormC) : fileName.Normalize(NormalizationForm.FormC),
            CreationTime = fileInfo.CreationTimeUtc,
            LastAccessTime = fileInfo.LastAccessTimeUtc,
            LastWriteTime = fileInfo.LastWriteTimeUtc,
            Attributes = Directory.Exists(fileInfo.FullName) ? FileAttributes.Directory : FileAttributes.Normal,
            Tick = 0,
        };

        // A null or empty internalName selects Create and any other value selects Update;
        // TransmitId replaces the base default with a hyphenated GUID.
        var clientJournalEvent = new PutClientJournalDto()
        {
            RfVirtualFile = file,
            TransmitId = Guid.NewGuid().ToString(),
            ClientJournalEventType = string.IsNullOrEmpty(internalName) ? ClientJournalEventType.Create : ClientJournalEventType.Update,
            DeviceId = deviceId,
        };

        return clientJournalEvent;
    }
}
