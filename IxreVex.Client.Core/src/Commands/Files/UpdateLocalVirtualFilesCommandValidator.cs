/*
 * Requires a ParentId that is not null, empty or whitespace, since the handler uses it both to
 * scope the sync and to look up the parent.
 */
using FluentValidation;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UpdateLocalVirtualFilesCommandValidator : AbstractValidator<UpdateLocalVirtualFilesCommand>
    {
        public UpdateLocalVirtualFilesCommandValidator()
        {
            RuleFor(x => x.ParentId).NotEmpty();
        }
    }
}
