/*
 * Turns the application's automatic start with Windows on or off through a registry Run entry. The
 * command carries the desired state, and the handler dispatches to an enable or a disable helper.
 * Both helpers use the registry service with the run key path and value name from
 * RegistrySettings. Enabling writes the full path of the executable, derived from the executing
 * assembly's folder, and disabling removes the value. Any exception ends up as false.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IxreVex.Client.Common.Configuration;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.Authorization
{
    public class SetAutomaticStartCommand : IRequest<bool>
    {
        public bool AutomaticStart { get; set; }

        public SetAutomaticStartCommand(bool automaticStart)
        {
            AutomaticStart = automaticStart;
        }
    }

    public class SetAutomaticStartCommandHandler : IRequestHandler<SetAutomaticStartCommand, bool>
    {
        private readonly IRegistryService _registryService;
        private readonly IOptions<RegistrySettings> _registrySettings;
        private readonly ILogger<SetAutomaticStartCommandHandler> _logger;

        public SetAutomaticStartCommandHandler(
            IRegistryService _registryService,
            IOptions<RegistrySettings> registrySettings,
            ILogger<SetAutomaticStartCommandHandler> _logger)
        {
            this._registryService = _registryService;
            _registrySettings = registrySettings;
            this._logger = _logger;
        }

        public async Task<bool> Handle(SetAutomaticStartCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation($"Processing SetAutomaticStartCommand: AutomaticStart = {request.AutomaticStart}");

                return request.AutomaticStart
                    ? await EnableAutomaticStart()
                    : await DisableAutomaticStart();
            }
            catch (Exception ex)
            {
                // The failure reaches callers only as false; the exception message goes to the
                // log.
                _logger.LogError("SetAutomaticStartCommandHandler: Exception occurred while processing the command. " + ex.Message);
                return false;
            }
        }

        private async Task<bool> DisableAutomaticStart()
        {
            _logger.LogInformation("Disabling automatic start...");
            // Removes the value named by RegistrySettings.Name under the run key; the result comes
            // straight from the registry service.
            bool result = await _registryService.RemoveRegistryValue(Path.Combine(_registrySettings.Value.WindowsStartupRunPath), _registrySettings.Value.Name);
            _logger.LogInformation(result ? "Successfully disabled automatic start." : "Failed to disable automatic start.");
            return result;
        }

        private async Task<bool> EnableAutomaticStart()
        {
            _logger.LogInformation("Enabling automatic start...");
            // The stored value is the assembly's directory joined with ExecutableBinaryFileName.
            // For example, folder C:\Apps\Tool and name Tool.exe give C:\Apps\Tool\Tool.exe. A
            // null directory throws, and Handle turns that into false.
            var exePath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) ?? throw new InvalidOperationException("Failed to retrieve executable path");

            bool result = await _registryService.AddOrUpdateRegistryValue(_registrySettings.Value.WindowsStartupRunPath, _registrySettings.Value.Name, Path.Combine(exePath, _registrySettings.Value.ExecutableBinaryFileName));
            _logger.LogInformation(result ? "Successfully enabled automatic start." : "Failed to enable automatic start.");
            return result;
        }
    }
}
