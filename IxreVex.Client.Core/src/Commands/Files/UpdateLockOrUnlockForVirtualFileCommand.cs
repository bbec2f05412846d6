/*
 * Carries the VirtualFile whose Id and IsLocked value the lock handler applies.
 */
using MediatR;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UpdateLockOrUnlockForVirtualFileCommand : IRequest<bool>
    {
        public VirtualFile VirtualFile { get; set; }
    }
}
