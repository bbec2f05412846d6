/*
 * Reads the stored application settings through the settings repository. Any exception is logged
 * and turned into a null result instead of being rethrown, so callers must handle a null Setting.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Settings
{
    public class GetSettingsQuery : IRequest<Setting>
    {
    }
    public class GetSettingsQueryHandler : IRequestHandler<GetSettingsQuery, Setting>
    {
        private readonly ISettingsRepository _settingsRepository;
        private readonly ILogger _logger;

        public GetSettingsQueryHandler(ISettingsRepository settingsRepository, ILogger<GetSettingsQueryHandler> logger)
        {
            // Unlike the session event handlers, this constructor does not guard against null
            // dependencies.
            _settingsRepository = settingsRepository;
            _logger = logger;
        }

        public async Task<Setting> Handle(GetSettingsQuery request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Handling GetSettingsQuery");
                var setting = await _settingsRepository.GetSettings();
                return setting;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while handling GetSettingsQuery: " + ex.Message);
                // Only ex.Message is logged, not the stack trace. The share handlers rethrow, but
                // this handler hides the failure behind null.
                return null;
            }
        }
    }
}
