/*
 * Bundles virtual file records with two tick counters and a flag marking a full catchup.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class CatchupDto
{
    public List<VirtualFileDto> RfVirtualFiles { get; set; }
    public long ShareTick { get; set; }
    public long LargestTick { get; set; }
    public bool FullCatchup { get; set; }
}
