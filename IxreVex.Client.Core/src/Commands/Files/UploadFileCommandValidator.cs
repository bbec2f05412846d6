/*
 * Requires a non-null Share and Dto from BaseFileCommand, and a FilePath that is not null, empty
 * or whitespace. TempVirtualFileId may be left unset.
 */
using FluentValidation;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UploadFileCommandValidator : AbstractValidator<UploadFileCommand>
    {
        public UploadFileCommandValidator()
        {
            RuleFor(x => x.Share).NotNull();
            RuleFor(x => x.Dto).NotNull();
            RuleFor(x => x.FilePath).NotEmpty();
        }
    }
}
