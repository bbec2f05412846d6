using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs.Files;

/// <summary>
/// Either ClientJournalEvent or Url is the thing to send, chosen by IsLargeFile; Code and Message
/// carry the remote outcome.
/// </summary>
public class UploadClientJournalResponse
{
    /// <summary>
    /// Gets or sets the CJEvent tha should be sent to the server in case that files is smaller than 2MB else it should be <see cref="Url"/>
    /// </summary>
    public PutClientJournalDto? ClientJournalEvent { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the file is large (> 2 mb) than use the url
    /// </summary>
    public bool IsLargeFile { get; set; }

    /// <summary>
    /// Gets the url to the file that the client should send
    /// </summary>
    public string? Url { get; set; }

    /// <summary>
    /// Gets or Sets a value that indicates whether the transmit has completed.
    /// </summary>
    public FileResponseCode? Code { get; set; }

    /// <summary>
    /// Gets or Sets the message from remote.
    /// </summary>
    public string Message { get; set; } = string.Empty;
}
