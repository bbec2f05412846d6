/*
 * Runs every registered FluentValidation validator for a MediatR request before passing the
 * request on down the pipeline. Failures from all validators are gathered, logged as one line and
 * thrown together as a ValidationException. When that happens, the next delegate is never called,
 * so the handler does not run for an invalid request.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IxreVex.Client.Core
{
    /// <summary>
    /// Validation behavior for MediatR commands
    /// </summary>
    /// <typeparam name="TRequest"></typeparam>
    /// <typeparam name="TResponse"></typeparam>
    public class ValidationBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    {
        /// <summary>
        /// This may be empty when no validator exists for TRequest, and then every request passes
        /// straight through.
        /// </summary>
        private readonly IEnumerable<IValidator<TRequest>> _validators;
        private readonly ILogger<ValidationBehavior<TRequest, TResponse>> _logger;

        public ValidationBehavior(IEnumerable<IValidator<TRequest>> validators, ILogger<ValidationBehavior<TRequest, TResponse>> logger)
        {
            _validators = validators;
            _logger = logger;
        }

        public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, System.Threading.CancellationToken cancellationToken)
        {
            var context = new ValidationContext<TRequest>(request);
            // ToList runs every validator now, so failures from all of them are collected rather
            // than only the first invalid result.
            var validationResults = _validators.Select(v => v.Validate(context)).Where(r => !r.IsValid).ToList();

            if (validationResults.Any())
            {
                var failures = validationResults.SelectMany(r => r.Errors).ToList();
                // Each failure is logged as its message, code and attempted value, and the
                // failures are joined with a separator.
                _logger.LogError("Validation Errors while app execution: " + string.Join(" | ", failures.Select(x => x.ErrorMessage + ": " + x.ErrorCode + " (" + x.AttemptedValue + ")")));
                throw new ValidationException(failures);
            }

            return await next();
        }
    }
}
