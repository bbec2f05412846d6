/*
 * Request carrying one local path and returning a bool; the validator rejects a null or empty
 * Path.
 */
using System.IO;
using FluentValidation;
using Microsoft.Extensions.Logging;
using MediatR;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.CloudDriveManage;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive;

public class DeletePlaceholderByPathCommand : IRequest<bool>
{
    public string Path { get; set; }
}

public class DeletePlaceholderByPathCommandValidator : AbstractValidator<DeletePlaceholderByPathCommand>
{
    public DeletePlaceholderByPathCommandValidator()
    {
        RuleFor(x => x.Path).NotEmpty();
    }
}
