/*
 * Reports whether the automatic start entry is registered. The handler asks the registry service
 * whether a value with the configured name exists under the configured startup run key, then logs
 * and returns that answer.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IxreVex.Client.Common.Configuration;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Registry
{
    public class GetAutomaticStartQuery : IRequest<bool>
    {
    }

    public class GetAutomaticStartQueryHandler : IRequestHandler<GetAutomaticStartQuery, bool>
    {
        private IRegistryService _registryService;
        private IOptions<RegistrySettings> _registrySettings;
        private ILogger<GetAutomaticStartQueryHandler> _logger;

        public GetAutomaticStartQueryHandler(IRegistryService registryService, IOptions<RegistrySettings> registrySettings, ILogger<GetAutomaticStartQueryHandler> _logger)

        {
            _registryService = registryService;

            _registrySettings = registrySettings;

            this._logger = _logger;
        }

        /// <summary>
        /// Both the key path and the value name come from RegistrySettings. Only existence is
        /// tested, not the stored data. Exceptions are logged with their message and rethrown
        /// unchanged.
        /// </summary>
        public async Task<bool> Handle(GetAutomaticStartQuery request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Handling GetAutomaticStartQuery");
                var result = await _registryService.RegistryValueExists(_registrySettings.Value.WindowsStartupRunPath, _registrySettings.Value.Name);
                _logger.LogInformation($"Registry value existence check result: {result}");
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while handling GetAutomaticStartQuery: " + ex.Message);
                throw;
            }


        }
    }
}
