/*
 * Records first-run state in the settings store. With no settings yet it stores FirstRun as true,
 * and with settings whose FirstRun is true it clears the flag to false. Once the flag is false,
 * the handler writes nothing. Errors are logged and swallowed, so callers never see a failure.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.Settings
{
    public class SetFirstRunCommand : IRequest
    {
    }

    public class SetFirstRunCommandHandler : IRequestHandler<SetFirstRunCommand>
    {
        private readonly ISettingsRepository _settingsRepository;
        private readonly ILogger _logger;

        public SetFirstRunCommandHandler(ISettingsRepository settingsRepository, ILogger<SetFirstRunCommandHandler> logger)
        {
            _settingsRepository = settingsRepository;
            _logger = logger;
        }

        public async Task Handle(SetFirstRunCommand request, CancellationToken cancellationToken)
        {
            try
            {

                _logger.LogInformation("Handling SetFirstRunCommand");
                var settings = await _settingsRepository.GetSettings();
                // Example: the first call finds no settings and writes true, the next call sees
                // true and writes false, and later calls change nothing.
                if (settings == null)
                {
                    await _settingsRepository.UpsertFirstRun(true);
                }
                else if (settings.FirstRun)
                {
                    await _settingsRepository.UpsertFirstRun(false);
                }

            }
            catch (Exception ex)
            {

                _logger.LogError("Error occurred while handling SetFirstRunCommand: " + ex.Message);
            }
        }
    }
}
