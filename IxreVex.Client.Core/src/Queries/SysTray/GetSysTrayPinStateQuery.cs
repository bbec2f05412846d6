using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;
using MediatR;

namespace IxreVex.Client.Core.Controls.Queries.SysTray
{
    /// <summary>
    /// Represents a query to check the pinned state of the system tray icon.
    /// </summary>
    public class GetSysTrayPinStateQuery : IRequest<bool>
    {
    }

    /// <summary>
    /// Handles the query to check the pinned state of the system tray icon.
    /// </summary>
    public class GetSysTrayPinStateQueryHandler : IRequestHandler<GetSysTrayPinStateQuery, bool>
    {
        private IPinSysTrayHandleService _pinSysTrayHandleService;
        private readonly ILogger<GetSysTrayPinStateQueryHandler> _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_pinSysTrayHandleService">IPinSysTrayHandleService</param>
        /// <param name="_logger">ILogger</param>
        public GetSysTrayPinStateQueryHandler(IPinSysTrayHandleService _pinSysTrayHandleService, ILogger<GetSysTrayPinStateQueryHandler> _logger)
        {
            // Parameters share the field names, so this. is required to assign the fields instead
            // of the parameters.
            this._pinSysTrayHandleService = _pinSysTrayHandleService;
            this._logger = _logger;
        }

        /// <summary>
        /// This method gets executed when a GetSysTrayPinStateQuery is dispatched.
        /// It retrieves the pinned state of the system tray icon.
        /// </summary>
        /// <param name="request">GetSysTrayPinStateQuery request.</param>
        /// <param name="cancellationToken">CancellationToken.</param>
        /// <returns>Returns bool indicating whether the system tray icon is pinned.</returns>
        public Task<bool> Handle(GetSysTrayPinStateQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Handling GetSysTrayPinStateQuery");

            // Reads the current value from the service; this handler never changes it.
            var sysTrayPinned = _pinSysTrayHandleService.SysTrayPinned;

            _logger.LogInformation($"Retrieved system tray pinned state: {sysTrayPinned}");

            // Work is synchronous; the value is wrapped in a completed task.
            return Task.FromResult(sysTrayPinned);
        }
    }
}
