/*
 * Rejects a lock or unlock command with a null VirtualFile; the Id and IsLocked values inside it
 * are not checked here.
 */
using FluentValidation;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UpdateLockOrUnlockForVirtualFileCommandValidator : AbstractValidator<UpdateLockOrUnlockForVirtualFileCommand>
    {
        public UpdateLockOrUnlockForVirtualFileCommandValidator()
        {
            RuleFor(x => x.VirtualFile).NotEmpty();
        }
    }
}
