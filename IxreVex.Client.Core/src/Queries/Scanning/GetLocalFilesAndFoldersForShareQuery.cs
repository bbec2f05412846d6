/*
 * Defines a MediatR request that carries a share id, that share's list, its virtual files and a
 * first-run flag, and is answered with a list of local virtual file DTOs for scanning.
 */
using FluentValidation;
using MediatR;
using IxreVex.Client.Common.Models.DTOs.Scanning;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Queries.Scanning
{
    public class GetLocalFilesAndFoldersForShareQuery : IRequest<List<LocalVirtualFileForScanningDTO>>
    {
        public string ShareId { get; set; }
        public List<Share> Shares { get; set; }
        public List<VirtualFile> VirtualFiles { get; set; }
        public bool IsFirstRun { get; set; }
    }
    public class GetLocalFilesAndFoldersForShareQueryValidator : AbstractValidator<GetLocalFilesAndFoldersForShareQuery>
    {
        public GetLocalFilesAndFoldersForShareQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only ids; the lists and the flag are not
            // checked, so they may arrive null or empty.
            RuleFor(x => x.ShareId)
               .NotEmpty();
        }
    }
}
