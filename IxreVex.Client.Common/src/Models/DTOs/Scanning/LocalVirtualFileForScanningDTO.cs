/*
 * Carries a scanned file's id, path and flags for local database presence and update, with both
 * flags false by default.
 */
namespace IxreVex.Client.Common.Models.DTOs.Scanning;

public class LocalVirtualFileForScanningDTO
{
    public string? Id { get; set; }
    public string? FullPath { get; set; } = null;
    public bool ExistInLocalDB { get; set; } = false;
    public bool IsUpdated { get; set; } = false;
}
