/*
 * Carries a batch of virtual file DTOs to sync under one parent Id, with a flag saying whether
 * that Id names a share.
 */
using System.Collections.Generic;
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Core.Controls.Commands.Files
{

    public class UpdateLocalVirtualFilesCommand : MediatR.IRequest
    {
        public IEnumerable<VirtualFileDto> VirtualFiles { get; set; }  
        public string ParentId { get; set; }
        public bool ParentIsShare { get; set; }
    }
}
