/*
 * Holds two long sizes, a total and an on-disk figure.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class LocalStorageDto
{
    public long TotalSize { get; set; }
    public long SizeOnDisk { get; set; }
}
