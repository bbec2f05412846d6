/*
 * Maps the incoming VirtualFileDto items to VirtualFile entities and passes them to
 * SyncVirtualFilesByParentId, scoped by ParentId. After the sync it loads the parent record and
 * writes it back, unchanged here, through that repository's update method. The parent is a share
 * when ParentIsShare is set and otherwise a virtual file. Errors are logged with the ParentId and
 * rethrown, so callers see failures as exceptions rather than a result value.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UpdateLocalVirtualFilesCommandHandler : IRequestHandler<UpdateLocalVirtualFilesCommand>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly IShareRepository _shareRepository;
        private readonly IMapper _mapper;
        private readonly ILogger<UpdateLocalVirtualFilesCommandHandler> _logger;

        public UpdateLocalVirtualFilesCommandHandler(
            IVirtualFileRepository virtualFileRepository,
            IShareRepository shareRepository,
            IMapper mapper,
            ILogger<UpdateLocalVirtualFilesCommandHandler> logger)
        {
            _virtualFileRepository = virtualFileRepository;
            _shareRepository = shareRepository;
            _mapper = mapper;
            _logger = logger;
        }

        public async Task Handle(UpdateLocalVirtualFilesCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Starting update of virtual files.");

                // Mapping DTOs to Entities
                var virtualFiles = _mapper.Map<List<VirtualFile>>(request.VirtualFiles);

                // Call the SyncVirtualFilesByParentId method on the repository
                await _virtualFileRepository.SyncVirtualFilesByParentId(virtualFiles, request.ParentId);

                // The flag decides which repository resolves ParentId, so it must match the kind
                // of record the Id belongs to.
                if (request.ParentIsShare)
                {
                    var share = await _shareRepository.GetShareById(request.ParentId);
                    await _shareRepository.UpdateShare(share);
                }
                else
                {
                    var virtualFile = await _virtualFileRepository.GetVirtualFileById(request.ParentId, false);
                    await _virtualFileRepository.UpdateVirtualFile(virtualFile);
                }

                _logger.LogInformation("Update of virtual files completed successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError($"UpdateLocalVirtualFilesCommandHandler: Exception occurred while updating virtual files for ParentId '{request.ParentId}'. {ex.Message}");
                // Rethrowing keeps the original stack trace. By this point the sync may already
                // have been written even though the parent update failed.
                throw;
            }
        }
    }
}
