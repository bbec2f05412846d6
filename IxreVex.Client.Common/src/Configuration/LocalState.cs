/*
 * Holds the local state path setting, empty unless configured.
 */
namespace IxreVex.Client.Common.Configuration;

public class LocalState
{
    public string Path { get; set; } = string.Empty;
}
