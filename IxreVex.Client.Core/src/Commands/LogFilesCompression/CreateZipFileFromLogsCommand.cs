/*
 * Asks the zip service to build an archive from the logs at a given folder path and returns the
 * path that the service reports. The validator requires the path to be non-null, non-empty and an
 * existing directory. The handler logs the call and hands back the service's result, or null if
 * anything throws.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.LogFilesCompression;

public class CreateZipFileFromLogsCommand : IRequest<string>
{
    public string CompressedFilePath { get; set; } = string.Empty;
}

public class CreateZipFileFromLogsCommandValidator : AbstractValidator<CreateZipFileFromLogsCommand>
{
    public CreateZipFileFromLogsCommandValidator()
    {
        // Rules are not short-circuited here. A null path fails all three rules, because
        // Directory.Exists returns false for null, while an empty string fails the last two.
        RuleFor(x => x.CompressedFilePath).NotNull().WithMessage("Folder path can not be null").NotEmpty().WithMessage("Folder path can not be empty")
            .Must(Directory.Exists).WithMessage(x => $"Path leads to a non-existent folder {x.CompressedFilePath}");
    }
}

public class CreateZipFileFromLogsCommandHandler : IRequestHandler<CreateZipFileFromLogsCommand, string>
{
    private readonly IZipFileService _zipFileService;
    private readonly ILogger<CreateZipFileFromLogsCommandHandler> _logger;


    public CreateZipFileFromLogsCommandHandler(IZipFileService zipFileService, ILogger<CreateZipFileFromLogsCommandHandler> logger)
    {
        _zipFileService = zipFileService ?? throw new ArgumentNullException(nameof(zipFileService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }


    public async Task<string> Handle(CreateZipFileFromLogsCommand request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("Creating ZIP file from logs at: " + request.CompressedFilePath);
            var result = await _zipFileService.CreateZipFileFromLogs(request.CompressedFilePath);
            _logger.LogInformation("ZIP file created successfully at: " + result);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("CreateZipFileFromLogsCommandHandler: Exception occurred while creating ZIP file from logs at '" + request.CompressedFilePath + "'. " + ex.Message);
            // Null is the failure signal, so callers must test the returned path for null instead
            // of catching an exception.
            return null!;
        }
    }
}
