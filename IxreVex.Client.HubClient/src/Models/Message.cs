/*
 * Payload that the hub client serializes to announce a user: the user id, the share and group id
 * lists, and a client type always set to the desktop platform.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.HubClient.Models;

public class Message
{
    public string UserId { get; set; }
    public int ClientType { get; set; }
    public List<string> ShareList { get; set; }
    public List<string> GroupList { get; set; }
    public Message(string userId, List<string> shareIds, List<string> groupIds)
    {
        UserId = userId;
        ClientType = (int)Platform.Desktop;
        ShareList = shareIds;
        GroupList = groupIds;
    }
}
