/*
 * Register returns uint cookies that Revoke accepts. RegisterUntilCancelled takes a cancellation
 * token instead of returning cookies.
 */
using System.Collections.Generic;
using System.Threading;
using Vanara.PInvoke;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    public interface IShellService
    {
        IReadOnlyList<uint> Register();

        void RegisterUntilCancelled(CancellationToken stoppingToken);

        void Revoke(IEnumerable<uint> cookies);
    }
}
