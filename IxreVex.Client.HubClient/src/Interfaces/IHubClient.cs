/*
 * Contract for a client that keeps one hub connection per domain, opens and closes them by domain,
 * and reports received envelopes and per-domain disconnects through events.
 */
using Microsoft.AspNet.SignalR.Client;
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.HubClient.Interfaces
{
    public interface IHubClient
    {
        public event EventHandler<Envelope> EnvelopeReceived;
        public event EventHandler<string> Disconnected;
        public List<HubConnection> HubConnections { get; set; }
        Task Connect(string token,string deviceId, string cookie, string domain, string userId, List<string> shareIds, List<string> groupIds);
        Task DisconnectAll();
        Task Disconnect(string domain);
    }
}
