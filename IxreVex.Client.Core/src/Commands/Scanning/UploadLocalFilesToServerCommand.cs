/*
 * A MediatR request with no response value that carries the local virtual files to upload; the
 * list starts out empty rather than null.
 */
using MediatR;
using IxreVex.Client.Common.Models.DTOs.Scanning;
using System.Collections.Generic;

namespace IxreVex.Client.Core.Controls.Commands.Scanning
{
    #region Command
    public class UploadLocalFilesToServerCommand : IRequest
    {
        public List<LocalVirtualFileForScanningDTO> LocalVirtualFilesForUpload { get; set; } = new List<LocalVirtualFileForScanningDTO>();
    }
    #endregion
}
