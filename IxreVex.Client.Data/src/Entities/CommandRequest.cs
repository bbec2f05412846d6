namespace IxreVex.Client.Data.Entities;

/// <summary>
/// A queued file command (upload, delete, rename, move): CommandName names the command and RequestJson holds it serialized.
/// </summary>
public class CommandRequest
{
    public string Id { get; set; }
    public string? CommandName { get; set; }
    public string? RequestJson { get; set; }
    public DateTime CreationDate { get; set; }
    public string? LocalVirtualFileId { get; set; }
    public string? FullPath { get; set; }
    public int RetryNumber { get; set; }
}
