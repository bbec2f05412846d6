/*
 * Describes an upload of the local file at FilePath; its handler answers with the resulting
 * VirtualFileDto paired with an ApplicationErrorType.
 */
using MediatR;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UploadFileCommand : BaseFileCommand, IRequest<(VirtualFileDto, ApplicationErrorType errorType)>
    {
        public string FilePath { get; set; }

        public string TempVirtualFileId { get; set; }

    }
}
