/*
 * Reports whether sync has started for the folder that holds a given file. The full path is made
 * relative to the local root folder. When the file's directory is the top-level folder itself, the
 * share record for that folder is asked. Otherwise the virtual file record of the directory is
 * asked. A missing record, or one without a value, counts as not started.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.CloudDriveLibrary.Interfaces;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers
{
    public class OnIsFileSyncStartedDelegate : IOnIsFileSyncStartedDelegate
    {
        private readonly IMediator _mediator;
        private readonly IConfigService _configService;

        public OnIsFileSyncStartedDelegate(IMediator mediator, IConfigService configService)
        {
            _mediator = mediator;
            _configService = configService;
        }

        public async Task<bool> IsFileSyncStarted(string fullPath)
        {
            var relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, fullPath);
            // For a relative path such as ShareA\Docs\a.txt this gives ShareA\Docs, which selects
            // the virtual file branch below.
            var directoryName = Path.GetDirectoryName(relativePath);

            // Determine if the directory is a top-level folder (i.e., the direct child of the root)
            var mainPath = PathUtility.GetTopLevelFolder(relativePath);

            // The == comparison is ordinal and case-sensitive, so the two paths must have the same
            // casing to take the share branch.
            if (directoryName == mainPath)
            {
                // A share that is not found gives false rather than an exception.
                return (await _mediator.Send(new GetLocalShareByPathQuery { Path = mainPath }))?.SyncStarted ?? false;
            }
            else
            {
                // The directory's own record is looked up by its relative path, so sync state is
                // read from the parent folder and not from the file.
                return (await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = directoryName }))?.SyncStarted ?? false;
            }
        }
    }
}
