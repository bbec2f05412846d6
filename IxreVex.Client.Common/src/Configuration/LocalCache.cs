/*
 * Holds the local cache keep period as an optional string value.
 */
namespace IxreVex.Client.Common.Configuration;

public class LocalCache
{
    public string? KeepPeriod { get; set; }
}
