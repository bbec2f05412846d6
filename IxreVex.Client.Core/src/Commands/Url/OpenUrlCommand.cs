using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.Url;

/// <summary>
/// Command to open a URL in the default web browser.
/// </summary>
public class OpenUrlCommand : IRequest
{
    public string Url { get; set; }
}

/// <summary>
/// Validator for <see cref="OpenUrlCommand"/>.
/// </summary>
public class OpenUrlCommandValidator : AbstractValidator<OpenUrlCommand>
{
    public OpenUrlCommandValidator()
    {
        // NotEmpty rejects null, "" and whitespace only; the text is not checked to be a
        // well-formed address.
        _ = RuleFor(x => x.Url).NotEmpty();
    }
}

/// <summary>
/// Handler for <see cref="OpenUrlCommand"/>.
/// </summary>
public class OpenUrlCommandHandler : IRequestHandler<OpenUrlCommand>
{
    private readonly ILogger<OpenUrlCommandHandler> _logger;

    public OpenUrlCommandHandler(ILogger<OpenUrlCommandHandler> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Handles the request to open a URL in the default web browser.
    /// </summary>
    /// <param name="request">The command containing the URL to open.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public Task Handle(OpenUrlCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("OpenUrlCommandHandler: Starting to open URL '{Url}'", request.Url);

        try
        {
            var processStartInfo = new ProcessStartInfo
            {
                FileName = request.Url,
                UseShellExecute = true,
            };
            // The browser process is not awaited or tracked; success means only that the shell
            // accepted the request.
            Process.Start(processStartInfo);
            _logger.LogInformation("OpenUrlCommandHandler: URL '{Url}' opened successfully.", request.Url);
            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            _logger.LogError($"OpenUrlCommandHandler: Exception occurred while opening URL '{request.Url}'. {e.Message}");
            // Unlike the other commands, the exception is rethrown through the returned task so
            // the caller sees the failure.
            return Task.FromException(e);
        }
    }
}
