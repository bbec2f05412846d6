/*
 * MediatR request that carries one VirtualFile and expects a bool result.
 */
using MediatR;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UpdateLocalVirtualFileCommand : IRequest<bool>
    {

        public VirtualFile VirtualFile { get; set; }
    }

   
}
