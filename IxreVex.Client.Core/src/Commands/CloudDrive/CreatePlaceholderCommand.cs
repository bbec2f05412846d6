/*
 * Creates cloud-files placeholders for one virtual file at every local path the repository reports
 * for it. For each path the handler maps the entity to a Placeholder, builds native placeholder
 * info and creates it in the parent folder with CfCreatePlaceholders. It then sets the item's
 * shell state from the file's lock flag. It returns true once all paths are handled, and false on
 * the first native failure or on any exception; the validator requires a non-empty VirtualFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Microsoft.Extensions.Logging;
using MediatR;
using IxreVex.Client.Common.Models.DTOs;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.CloudDriveLibrary.Shell;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.CloudDriveManage;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive;

public class CreatePlaceholderCommand : IRequest<bool>
{
    public VirtualFile VirtualFile { get; set; }
}

public class CreatePlaceholderCommandValidator : AbstractValidator<CreatePlaceholderCommand>
{
    public CreatePlaceholderCommandValidator()
    {
        RuleFor(x => x.VirtualFile).NotEmpty();
    }
}

public class CreatePlaceholderCommandHandler : IRequestHandler<CreatePlaceholderCommand, bool>
{
    private readonly IMapper _mapper;
    private readonly IConfigService _configService;
    private readonly IVirtualFileRepository _virtualFileRepository;
    private readonly ILogger<CreatePlaceholderCommandHandler> _logger;

    public CreatePlaceholderCommandHandler(IMapper mapper, IConfigService configService, IVirtualFileRepository virtualFileRepository, ILogger<CreatePlaceholderCommandHandler> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _mapper = mapper;
        _configService = configService;
        _virtualFileRepository = virtualFileRepository;
    }

    public async Task<bool> Handle(CreatePlaceholderCommand request, CancellationToken cancellationToken)
    {

        _logger.LogInformation("Create placeholder command. Start processing");
        try
        {
            // Repository paths are relative and are joined to the local root below; one virtual
            // file may appear at several paths.
            var paths = await _virtualFileRepository.GetPaths(request.VirtualFile.Id);
            foreach (var path in paths)
            {
                string relativePath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, path);
                _logger.LogInformation("Create placeholder command. Resolved path: " + relativePath);
                // A path is skipped when an item of the matching kind already exists there. The
                // check is by kind: a file at a folder's path does not cause a skip.
                if ((request.VirtualFile.IsFile && File.Exists(relativePath)) || (!request.VirtualFile.IsFile && Directory.Exists(relativePath)))
                    continue;


                var placeholder = _mapper.Map<Placeholder>(request.VirtualFile);

                // The list is handed to infos, whose using declaration disposes the native
                // placeholder data at the end of each loop pass.
                var placeholders = new SafePlaceHolderList();
                placeholders.Add(CloudDriveHelper.CreatePlaceholderInfo(placeholder));

                using var infos = placeholders;
                var array = infos.ToArray();

                // CfCreatePlaceholders takes the folder that will hold the new entries, so the
                // parent of the resolved path is passed, with trailing whitespace trimmed.
                var path2 = Path.GetDirectoryName(relativePath)?.TrimEnd();
                _logger.LogInformation("Create placeholder command. Target folder: " + path2);
                // Only one entry is ever in the array, so entriesProcessed is 0 or 1 and is only
                // logged.
                HRESULT hr = CfCreatePlaceholders(path2, array, Convert.ToUInt32(array.Length), CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE, out uint entriesProcessed);
                _logger.LogInformation($"Create placeholder command. Entries processed: {entriesProcessed}");

                // Failing on any path stops the loop at once; placeholders made for earlier paths
                // stay in place.
                if (!hr.Succeeded)
                {
                    _logger.LogError("Create placeholder command failed");
                    return false;
                }
                
                // The state is set only after the placeholder exists, because it targets the item
                // at the resolved path.
                var customStateProvider = new CustomStateProvider();

                // Set the item state according to the file's lock
                await customStateProvider.SetItemStatesAsync(Path.Combine(_configService.CloudDriveContext.LocalRootFolder, path), request.VirtualFile.IsLocked, false);
            }
        }
        catch (Exception ex)
        {
            // Repository, mapping and native-call exceptions all end here; only the message is
            // logged, not the stack trace.
            _logger.LogError("Create placeholder command failed. Exception: " + ex.Message);
            return false;
        }

        _logger.LogInformation("Create placeholder command. Successfully completed");
        return true;
    }
}
