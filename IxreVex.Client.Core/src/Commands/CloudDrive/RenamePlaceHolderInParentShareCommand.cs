using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common;
using IxreVex.Client.Data;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using Vanara.PInvoke;
using FluentValidation;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    /// <summary>
    /// Handles the case where the shared folder is renamed. (New VirtualFile data "pathInSharedRootDirectory" for the file whose share.name has changed). 
    /// Then update the parent share to reflect the new folder name (add a placeholder).
    /// </summary>
    public class RenamePlaceHolderInParentShareCommand : IRequest<bool>
    {
        // New VirtualFile data for the file whose share.name has changed.
        public VirtualFile VirtualFile { get; set; }
        public string OldName { get; set; }
    }

    /// <summary>
    /// This validator only requires VirtualFile; OldName may be empty.
    /// </summary>
    public class RenamePlaceHolderInParentShareCommandValidator : AbstractValidator<RenamePlaceHolderInParentShareCommand>
    {
        public RenamePlaceHolderInParentShareCommandValidator()
        {
            RuleFor(x => x.VirtualFile).NotEmpty();
        }
    }
}
