/*
 * Tracks connectivity by pinging a configured address with a 3-second timeout. It checks once in
 * the constructor, then on each timer interval after Start and on every OS network availability
 * change. ConnectionStatusChanged is raised only when a result differs from the stored status.
 */
using System.Net.NetworkInformation;
using System.Timers;
using Microsoft.Extensions.Configuration;
using Timer = System.Timers.Timer;
using IxreVex.Client.Common.Interfaces;

namespace IxreVex.Client.Common.Services;

public class InternetConnectionMonitorService : IInternetConnectionMonitorService
{
    public event Action<bool> ConnectionStatusChanged;

    private readonly Timer _timer;

    private readonly string _pingAddress;

    private bool _isConnected;
    public bool IsConnected => _isConnected;

    public InternetConnectionMonitorService(IConfiguration configuration, double checkInterval = 5000)
    {
        _pingAddress = configuration["InternetConnection:PingAddress"];
        // The ping is synchronous, so construction can block for up to the timeout.
        _isConnected = IsInternetAvailable();

        _timer = new Timer(checkInterval);
        _timer.Elapsed += async (_, _) =>
        {
            await CheckConnectionAsync();
        };

        NetworkChange.NetworkAvailabilityChanged += (s, e) =>
        {
            OnNetworkChange(e.IsAvailable);
        };
    }

    public void Start()
    {
        _timer.Start();
    }

    public void Stop()
    {
        _timer.Stop();
    }

    private async Task CheckConnectionAsync()
    {
        bool currentStatus = IsInternetAvailable();
        // Only transitions are reported, so repeated checks with the same result stay silent.
        if (currentStatus != _isConnected)
        {
            _isConnected = currentStatus;
            ConnectionStatusChanged?.Invoke(_isConnected);
        }
    }

    private void OnNetworkChange(bool isAvailable)
    {
        // The reported availability is ignored; a ping on a pool thread decides the status.
        _ = Task.Run(async () => await CheckConnectionAsync());
    }

    private bool IsInternetAvailable()
    {
        try
        {
            using var ping = new Ping();
            var reply = ping.Send(_pingAddress, 3000);
            return reply?.Status == IPStatus.Success;
        }
        catch
        {
            // Any exception, such as an unresolvable host or a missing configured address, counts
            // as offline.
            return false;
        }
    }
}
