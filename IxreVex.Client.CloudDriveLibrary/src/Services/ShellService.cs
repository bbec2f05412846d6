using System.Collections.Generic;
using System.Threading;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using Microsoft.Extensions.Logging;
using Vanara.PInvoke;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
    /// <summary>
    /// Makes the shell extensions (Explorer context menu, custom state) reachable by Explorer:
    /// each class factory is registered as a COM class object under its type's CLSID, and the
    /// returned cookies revoke them again.
    /// </summary>
    public class ShellService : IShellService
    {
        private readonly IEnumerable<IClassFactoryOf> _classFactories;
        private readonly ILogger<ShellService> _logger;

        public ShellService(IEnumerable<IClassFactoryOf> classFactories, ILogger<ShellService> logger)
        {
            _classFactories = classFactories;
            _logger = logger;
        }

        public IReadOnlyList<uint> Register()
        {
            var cookies = new List<uint>();
            foreach (var factory in _classFactories)
            {
                var hr = Ole32.CoRegisterClassObject(factory.Type.GUID, factory, Ole32.CLSCTX.CLSCTX_LOCAL_SERVER, Ole32.REGCLS.REGCLS_MULTIPLEUSE, out var cookie);
                if (hr.Failed)
                {
                    _logger.LogError($"Registering class object {factory.Type.Name} failed: {hr}");
                    continue;
                }
                cookies.Add(cookie);
            }
            return cookies;
        }

        public void RegisterUntilCancelled(CancellationToken stoppingToken)
        {
            var cookies = Register();
            stoppingToken.WaitHandle.WaitOne();
            Revoke(cookies);
        }

        public void Revoke(IEnumerable<uint> cookies)
        {
            if (cookies == null)
                return;

            foreach (var cookie in cookies)
            {
                Ole32.CoRevokeClassObject(cookie);
            }
        }
    }
}
