/*
 * Defines a MediatR command that writes a Base64-encoded image to a file path, a FluentValidation
 * validator requiring both strings to be non-null, and a handler. The handler splits the path into
 * a directory and a file name and passes them to IFileService.SaveBase64ImageAsync. Errors are
 * logged and not rethrown, so a failed save completes the same way as a successful one.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.Users;

/// <summary>
/// Command to save an image from a Base64 encoded string to a specified path on the local file system.
/// </summary>
public class SaveImageToLocalFilesSystemCommand : IRequest
{
    public String ImagePath { get; set; } = null!;
    public String Base64String { get; set; } = null!;
}

/// <summary>
/// Validator for <see cref="SaveImageToLocalFilesSystemCommand"/>.
/// </summary>
public class SaveImageToLocalFilesSystemCommandValidator : AbstractValidator<SaveImageToLocalFilesSystemCommand>
{
    public SaveImageToLocalFilesSystemCommandValidator()
    {
        // These rules reject null but accept empty strings.
        _ = RuleFor(x => x.ImagePath).NotNull();
        _ = RuleFor(x => x.Base64String).NotNull();
    }
}

/// <summary>
/// Handler for <see cref="SaveImageToLocalFilesSystemCommand"/>.
/// </summary>
public class SaveImageToLocalFilesSystemCommandHandler : IRequestHandler<SaveImageToLocalFilesSystemCommand>
{
    private readonly ILogger<SaveImageToLocalFilesSystemCommandHandler> _logger;
    private readonly IFileService _fileService;

    public SaveImageToLocalFilesSystemCommandHandler(ILogger<SaveImageToLocalFilesSystemCommandHandler> logger, IFileService fileService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
    }

    public async Task Handle(SaveImageToLocalFilesSystemCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // FileInfo splits the path: for example, "C:\Images\avatar.png" gives DirectoryName
            // "C:\Images" and Name "avatar.png". A relative path is resolved against the current
            // directory, and an empty or malformed path throws here and is caught below.
            var fi = new FileInfo(request.ImagePath);
            await _fileService.SaveBase64ImageAsync(fi.DirectoryName!, fi.Name, request.Base64String);
        }
        catch (Exception e)
        {
            _logger.LogError($"SaveImageToLocalFilesSystemCommand: Failed to save image. Path: \"{request.ImagePath}\", message: {e.Message}", e);
        }
    }
}
