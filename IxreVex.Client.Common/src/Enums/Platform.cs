namespace IxreVex.Client.Common.Enums;
/// <summary>
/// The kind of client announced to the hub (Message.ClientType); this client is Desktop.
/// </summary>
public enum Platform
{
    Desktop
}
