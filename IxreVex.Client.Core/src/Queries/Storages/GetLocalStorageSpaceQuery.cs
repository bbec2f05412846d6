using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models.DTOs;
using MediatR;

namespace IxreVex.Client.Core.Controls.Queries.Storages
{
    /// <summary>
    /// Represents a query to Get local storage space.
    /// </summary>
    public class GetLocalStorageSpaceQuery : IRequest<LocalStorageDto>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GetLocalStorageSpaceQuery() : base()
        {
        }
    }

    /// <summary>
    /// When a GetLocalStorageSpaceQuery is dispatched. It fetchs the total size and size on disk.
    /// </summary>
    public class GetLocalStorageSpaceQueryHandler : IRequestHandler<GetLocalStorageSpaceQuery, LocalStorageDto>
    {
        private readonly IConfigService _configService;
        private readonly ILogger<GetLocalStorageSpaceQueryHandler> _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configService">IConfigService</param>
        /// <param name="logger">ILogger [<see cref="GetLocalStorageSpaceQueryHandler"/>]</param>
        public GetLocalStorageSpaceQueryHandler(IConfigService configService, ILogger<GetLocalStorageSpaceQueryHandler> logger)
        {
            this._configService = configService;
            this._logger = logger;
        }

        /// <summary>
        /// This method getting executed when a GetLocalStorageSpaceQuery is dispatched. Then it fetches the LocalStorageDto.
        /// </summary>
        /// <param name="request">GetLocalStorageSpaceQuery request.</param>
        /// <param name="cancellationToken">CancellationToken.</param>
        /// <returns>Returns LocalStorageDto</returns>
        public Task<LocalStorageDto> Handle(GetLocalStorageSpaceQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Handling GetLocalStorageSpaceQuery request.");

            // Sizes are measured under the local root folder taken from the current cloud drive
            // context.
            var localRootPath = _configService.CloudDriveContext.LocalRootFolder;
            // Two separate walks of the folder: one for logical size and one for size on disk,
            // which differ for files held only in the cloud.
            var totalSize = FolderHelpers.GetFolderSize(localRootPath);
            var sizeOnDisk = FolderHelpers.GetFolderSizeOnDisk(localRootPath);

            // Runs synchronously on the calling thread even though the handler returns a Task.
            return Task.FromResult(new LocalStorageDto
            {
                TotalSize = totalSize,
                SizeOnDisk = sizeOnDisk
            });
        }
    }
}
