/*
 * Produces share view models with local disk usage. It loads the shares, maps them all to DTOs
 * with AutoMapper, then looks for each share's folder under the local root. For every folder that
 * exists it fills in the size on disk, the total size, the used percentage and a color from the
 * skin config. Shares without a local folder are still returned, carrying only their mapped
 * values. Errors are logged and rethrown.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.Shares
{
    public class GetLocalSharesWithDiskUsagesQuery : IRequest<IEnumerable<ShareViewModelDto>>
    {
    }
    public class GetLocalSharesWithDiskUsagesQueryHandler : IRequestHandler<GetLocalSharesWithDiskUsagesQuery, IEnumerable<ShareViewModelDto>>
    {
        private readonly IShareRepository _shareRepository;
        /// <summary>
        /// The logger uses GetLocalSharesQueryHandler as its category, and the messages name
        /// GetLocalSharesQuery, so this handler's log lines look like that handler's.
        /// </summary>
        private readonly ILogger<GetLocalSharesQueryHandler> _logger;
        private readonly IConfigService _configService;
        private readonly IMapper _mapper;

        public GetLocalSharesWithDiskUsagesQueryHandler(IShareRepository shareRepository, 
            ILogger<GetLocalSharesQueryHandler> logger, 
            IConfigService configService,
            IMapper mapper)
        {
            _shareRepository = shareRepository;
            _logger = logger;
            _configService = configService;
            _mapper = mapper;
        }
        public async Task<IEnumerable<ShareViewModelDto>> Handle(GetLocalSharesWithDiskUsagesQuery request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Handling GetLocalSharesQuery to retrieve shares.");

                var localRootFolder = _configService.CloudDriveContext.LocalRootFolder;

                var shares = await _shareRepository.GetShares();

                // The generic arguments require shares to be a List<Share>. Mapping happens before
                // any disk checks, so every share reaches the output.
                var shareViewModelDtos = _mapper.Map<List<Share>, List<ShareViewModelDto>>(shares);

                foreach (var shareDto in shareViewModelDtos) 
                {

                    // The local folder is the root folder joined with the share's Name, so
                    // renaming a share changes which folder is measured.
                    var localShareFolderPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, shareDto.Name);
                    if (Directory.Exists(localShareFolderPath)) 
                    {
                        long localShareFolderSize = FolderHelpers.GetFolderSizeOnDisk(localShareFolderPath);
                        shareDto.UsedSpaceInBytes = localShareFolderSize;

                        long localShareMaxFolderSize = FolderHelpers.GetFolderSize(localShareFolderPath);
                        shareDto.TotalSpaceInBytes = localShareMaxFolderSize;

                        // The used bytes are multiplied by 100 before the integer division to keep
                        // precision: 250 bytes on disk out of 1000 gives 250*100/1000 = 25. A
                        // total of 0 yields 0 instead of dividing by zero.
                        long usedDiskSpacePercentage = shareDto.TotalSpaceInBytes != 0 ? localShareFolderSize * 100 / shareDto.TotalSpaceInBytes : 0;
                        shareDto.UsedSpacePercentage = (int)usedDiskSpacePercentage;

                        // The config is loaded inside the loop, once for each share that has a
                        // local folder.
                        var coloringConfig = SkinningService.LoadConfig();
                        shareDto.HexColor = coloringConfig.Color;
                    }
                }

                _logger.LogInformation($"Successfully retrieved {shareViewModelDtos.Count()} shares.");

                return shareViewModelDtos;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while handling GetLocalSharesQuery. Exception: " + ex.Message);
                throw;
            }
        }
    }
}
