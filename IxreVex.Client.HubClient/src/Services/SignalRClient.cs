/*
 * Keeps one SignalR hub connection per domain, each aimed at that domain's clientgateway host and
 * authenticated by a connection token plus an auth cookie. Connect builds the connection, stores
 * its proxy under the connection Url, wires the receive handler and the state handler, then starts
 * it. A failed start undoes that registration and raises a critical notification. Once a
 * connection is up, the state handler sends an Online envelope with the latest user, share and
 * group ids. On Reconnecting, the state handler tears the connection down and raises Disconnected
 * with the domain. Incoming envelopes from this same device are dropped, except login events.
 */
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Files;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.HubClient.Interfaces;
using IxreVex.Client.HubClient.Models;
using IxreVex.Client.Infrastructure.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using CookieContainer = System.Net.CookieContainer;

namespace IxreVex.Client.HubClient.Services
{
    public class SignalRClient : IHubClient
    {
        private const string HUB_NAME = "RfHub";
        private const string SEND_METHOD_NAME = "SendMessage";
        private const string RECEIVE_METHOD_NAME = "ReciveEnvelope";
        private const string AUTH_COOKIE_NAME = ".ASPXAUTH";
        /// <summary>
        /// _userId, _deviceId, _shareIds and _groupIds are shared by every connection and are
        /// overwritten by each Connect call that passes the domain check.
        /// </summary>
        private string _userId;

        private string _deviceId;
        public List<HubConnection> HubConnections { get; set; } = new List<HubConnection>();
        /// <summary>
        /// Proxies keyed by connection Url; entries are added and removed together with
        /// HubConnections.
        /// </summary>
        private Dictionary<string, IHubProxy> _hubProxys = new();
        private List<string> _shareIds;
        private List<string> _groupIds;
        private readonly ILogger<SignalRClient> _logger;
        private readonly INotificationService _notificationService;

        public SignalRClient(ILogger<SignalRClient> logger, INotificationService notificationService)
        {
            _logger = logger;
            _notificationService = notificationService;
        }
        public event EventHandler<Envelope> EnvelopeReceived;

        /// <summary>
        /// Fires when a hub disconnects.
        /// Payload: domain string for the disconnected hub.
        /// </summary>
        public event EventHandler<string> Disconnected;

        public async Task Connect(string token, string deviceId, string cookie, string domain, string userId, List<string> shareIds, List<string> groupIds)
        {
            // If already connected to this domain return
            if (HubConnections.Any(c => c != null && !string.IsNullOrEmpty(c.Url) && c.Url.Contains($"https://clientgateway.{domain}/signalr"))) return;
            // Reaching here means no connection Url contains this domain's gateway path. The
            // library's default Url adds /signalr/ to the base address given below, and that is
            // the path the check matches.
            _userId = userId;
            _deviceId = deviceId;
            _shareIds = shareIds;
            _groupIds = groupIds;
            var myCookieJar = new CookieContainer();
            // The auth cookie is scoped to the gateway host, so the connection sends it with its
            // requests to that host.
            myCookieJar.Add(new Uri($"https://clientgateway.{domain}"), new System.Net.Cookie(AUTH_COOKIE_NAME, cookie));
            // Each connection gets a new random ConnectionId and gives up on a transport attempt
            // after five seconds.
            var hubConnection = new HubConnection($"https://clientgateway.{domain}")
            {
                ConnectionToken = token,
                CookieContainer = myCookieJar,
                ConnectionId = Guid.NewGuid().ToString(),
                TransportConnectTimeout = TimeSpan.FromSeconds(5)
            };
            // The connection is added before Start and removed again below if Start fails, so a
            // later Connect for this domain can try again.
            HubConnections.Add(hubConnection);

            var hubProxy = hubConnection.CreateHubProxy(HUB_NAME);
            // Dictionary.Add throws on a repeated key; the domain check at the top keeps a second
            // connection with the same Url from reaching this point.
            _hubProxys.Add(hubConnection.Url, hubProxy);

            // The handler captures this proxy and this connection, so the state logic acts on the
            // connection whose state changed.
            hubConnection.StateChanged += async (args) =>
            {
                await Connection_StateChanged(hubProxy, hubConnection, args);
            };

            // Registered before Start, so the handler is already in place when the connection
            // comes up.
            hubProxy.On<Envelope>(RECEIVE_METHOD_NAME, ReciveEnvelope);
            try
            {
                await hubConnection.Start();
                _logger.LogInformation("SignalRHUb connected");
            }
            catch (Exception ex)
            {
                _logger.LogError("SignalRHUb failed to connect: " + ex.Message, ex);
                HubConnections.Remove(hubConnection);
                _hubProxys.Remove(hubConnection.Url);
                hubConnection.Dispose();
                // The exception is not rethrown, so the caller's task completes normally whether
                // or not the start succeeded.
                _notificationService.HandleNotification(new Error("Error", "l_syncronizing", "l_Failed", true, NotificationSeverity.Critical));

            }
        }
        /// <summary>
        /// Disconnect from the hub of a domain
        /// </summary>
        public async Task Disconnect(string domain)
        {
            try
            {
                // Matches the same gateway-path test that Connect uses; an unknown domain does
                // nothing.
                var hubConnection = HubConnections.FirstOrDefault(c => c != null && !string.IsNullOrEmpty(c.Url) && c.Url.Contains($"https://clientgateway.{domain}/signalr"));
                if (hubConnection != null)
                {
                    _hubProxys.Remove(hubConnection.Url);
                    hubConnection.Stop();
                    hubConnection.Dispose();
                    // Removing the connection lets a later Connect for this domain pass its domain
                    // check. Any exception in these steps is logged, not thrown.
                    HubConnections.Remove(hubConnection);
                    _logger.LogInformation("SignalR Hub disconnected. " + hubConnection?.Url);
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("SignalR Hub failed to disconnect from domain: " + domain + ". " + ex.Message, ex);

            }
        }

        /// <summary>
        /// Disconnect from all domains 
        /// </summary>
        public async Task DisconnectAll()
        {
            // Iterates a copy of the list; a failure on one connection is logged and the loop goes
            // on to the rest.
            foreach (var hubConnection in HubConnections.ToList())
            {
                try
                {
                    if (hubConnection != null)
                    {
                        hubConnection.Stop();
                        hubConnection?.Dispose();
                        _logger.LogInformation("SignalR Hub disconnected. " + hubConnection?.Url);
                    }

                }
                catch (Exception ex)
                {
                    _logger.LogError("SignalR Hub failed to disconnect: " + hubConnection?.Url + ". " + ex.Message, ex);
                }
            }
            // Both collections are replaced with new instances rather than cleared, so any
            // reference to the old list keeps its old contents.
            HubConnections = new List<HubConnection>();
            _hubProxys = new Dictionary<string, IHubProxy>();
        }

        /// <summary>
        /// Send connect message on statechanged
        /// </summary>
        /// <param name="obj"></param>
        private async Task Connection_StateChanged(IHubProxy hubProxy, HubConnection hubConnection, StateChange obj)
        {
            // Built from the shared fields at the time of the change, so it carries the ids from
            // the most recent Connect call.
            string message = JsonSerializer.Serialize(new Message(_userId, _shareIds, _groupIds));

            if (obj.NewState == ConnectionState.Connected)
            {
                try
                {
                    // An Online envelope is sent each time a connection enters Connected. An
                    // invocation error is logged at information level without its details.
                    hubProxy.Invoke(SEND_METHOD_NAME, new Envelope { Message = message, RnaSender = _userId, MessageType = MessageType.Online });
                }
                catch (Exception)
                {
                    _logger.LogInformation("Invoking online method fails:");
                }
            }
            else if (obj.NewState == ConnectionState.Reconnecting)
            {
                var domain = hubConnection.Url.Replace("https://clientgateway.", "").Replace("/signalr", "").Replace("/", "");
                // Instead of letting the library reconnect, the connection is dropped and
                // listeners receive the domain, so they can call Connect again.
                await Disconnect(domain);
                Disconnected.Invoke(this, domain);
            }
        }

        private void ReciveEnvelope(Envelope envelope)
        {
            // The envelope's Message holds a JSON journal event; only its DeviceId and event type
            // are used here.
            var eje = JsonSerializer.Deserialize<ClientJournalEventDto>(envelope.Message);
            // Skip self
            if (eje?.DeviceId == _deviceId && eje.ClientJournalEventType != ClientJournalEventType.UserLogin) return;
            // Events from other devices are forwarded. This device's own events are dropped unless
            // their type is UserLogin.
            EnvelopeReceived?.Invoke(this, envelope);
        }

    }
}
