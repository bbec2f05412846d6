/*
 * Reconnects hub connections for the user's domains when they have been lost, checking every ten
 * minutes once Start is called. On each timer tick it asks the mediator for the user's domains and
 * keeps those that match no current hub connection. For each of those it sends a disconnect
 * command and then a connect command. The first tick after construction does no work, and any
 * exception from a tick is swallowed.
 */
using MediatR;
using IxreVex.Client.Core.Controls.Commands.SignalR;
using IxreVex.Client.Core.Controls.Queries.Authorization;
using IxreVex.Client.HubClient.Interfaces;
using IxreVex.Client.HubClientHandler.Interfaces;

namespace IxreVex.Client.HubClientHandler.Services
{
    public class HubConnectionMonitorService : IHubConnectionMonitorService
    {
        private readonly System.Timers.Timer _timer;
        private readonly IMediator _mediator;
        private readonly IHubClient _hubClient;
        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        private bool _first = true;

        public HubConnectionMonitorService(IMediator mediator, IHubClient hubClient)
        {
            _mediator = mediator;
            _hubClient = hubClient;
            // The interval is in milliseconds: 10 * 60_000 = 600,000 ms, which is ten minutes.
            _timer = new System.Timers.Timer(10 * 60_000);
            _timer.Elapsed += async (_, _) =>
            {
                try
                {
                    await CheckConnectionAsync();
                }
                catch (Exception)
                {
                    // A failed check is tried again on the next tick.
                }
            };
        }

        private async Task CheckConnectionAsync()
        {
            // The flag is never set back to true, so only the first tick ever is skipped. The
            // earliest real check therefore comes about twenty minutes after Start.
            if (_first)
            {
                _first = false;
                return;
            }
            var domains = (await _mediator.Send(new GetUserDomainsQuery())).Where(d =>
                !_hubClient.HubConnections.Any(h => h != null && !string.IsNullOrEmpty(h.Url)
                                                                && h.Url.Contains("https://clientgateway." + d.Domain))).ToList();

            // Each command is awaited, so one domain is disconnected and reconnected before the
            // next domain starts.
            foreach (var domain in domains)
            {
                await _mediator.Send(new DisconnectFromHubCommand { Domain = domain.Domain });
                await _mediator.Send(new ConnectToHubComand { Domain = domain.Domain });
            }
        }
    }
}
