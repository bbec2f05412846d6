/*
 * Rejects an UpdateLocalVirtualFileCommand whose VirtualFile is null or equal to its type's
 * default, as FluentValidation's NotEmpty defines it.
 */
using FluentValidation;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UpdateLocalVirtualFileCommandValidator : AbstractValidator<UpdateLocalVirtualFileCommand>
    {
        public UpdateLocalVirtualFileCommandValidator()
        {
            RuleFor(x => x.VirtualFile).NotEmpty();
        }
    }
}
