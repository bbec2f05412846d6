using System.Collections.Concurrent;

namespace IxreVex.Client.ApiClient.Helpers
{
    /// <summary>
    /// Domains whose server failed recently. A blocked domain is skipped without a network call
    /// until its block expires, so a failing server is not hit by every retry (the command
    /// requests are retried every second) and is tried again after the block.
    /// One instance is shared by the whole app (a singleton), so it is safe across threads.
    /// </summary>
    public class DomainBlocklist
    {
        private static readonly TimeSpan BlockDuration = TimeSpan.FromMinutes(5);

        private readonly ConcurrentDictionary<string, DateTime> _blockedUntil = new(StringComparer.OrdinalIgnoreCase);

        public bool IsAllowed(string domain)
        {
            if (domain is null || !_blockedUntil.TryGetValue(domain, out var until))
            {
                return true;
            }

            if (DateTime.UtcNow < until)
            {
                return false;
            }

            _blockedUntil.TryRemove(new KeyValuePair<string, DateTime>(domain, until));
            return true;
        }

        public void Block(string domain)
        {
            if (domain is null)
            {
                return;
            }

            _blockedUntil[domain] = DateTime.UtcNow + BlockDuration;
        }

        public List<string> GetBlockedDomains()
        {
            var now = DateTime.UtcNow;
            return _blockedUntil.Where(entry => entry.Value > now).Select(entry => entry.Key).ToList();
        }
    }
}
