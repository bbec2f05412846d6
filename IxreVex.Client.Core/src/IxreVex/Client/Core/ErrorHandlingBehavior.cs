using MediatR;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace IxreVex.Client.Core
{
    /// <summary>
    /// Handles unhandled exceptions thrown from the command or query execution
    /// Avoid breaking the app on unhandled exception inside any command execution
    /// </summary>
    /// <typeparam name="TRequest"></typeparam>
    /// <typeparam name="TResponse"></typeparam>
    public class ErrorHandlingBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
        where TResponse : class, new()
    {
        private readonly ILogger<ErrorHandlingBehavior<TRequest, TResponse>> _logger;

        public ErrorHandlingBehavior(ILogger<ErrorHandlingBehavior<TRequest, TResponse>> logger)
        {
            _logger = logger;
        }

        public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, System.Threading.CancellationToken cancellationToken)
        {
            // Cancellation is rethrown so callers can stop a request; any other failure becomes an
            // empty TResponse.
            try
            {
                return await next();
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                // The exception is passed as a format argument, so only its message reaches the
                // log text.
                _logger.LogCritical("Exception while MediatR command execution " + e.Message, e);
                // Needs the class, new() constraint; callers get a default-constructed response
                // instead of an exception.
                return new TResponse();
            }
        }
    }
}
