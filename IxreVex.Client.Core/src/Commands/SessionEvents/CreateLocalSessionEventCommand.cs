/*
 * Defines a MediatR command that describes a local session event: action type, status, full path
 * and an optional custom message. A FluentValidation validator checks it.
 */
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Data;
using IxreVex.Client.Domain.Interfaces;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;


namespace IxreVex.Client.Core.Controls.Commands.SessionEvents;
public class CreateLocalSessionEventCommand : IRequest<bool>
{
    public ActionType ActionType { get; set; }

    public ActionStatus ActionStatus { get; set; }
    public string FullPath { get; set; }
    public string CustomMessage { get; set; }

}

public class CreateLocalSessionEventCommandValidator : AbstractValidator<CreateLocalSessionEventCommand>
{
    public CreateLocalSessionEventCommandValidator()
    {
        RuleFor(x => x.ActionType).NotNull();
        RuleFor(x => x.ActionStatus).NotNull();
        // FullPath must be set, while CustomMessage has no rule and may be null.
        RuleFor(x => x.FullPath).NotNull();
    }
}
