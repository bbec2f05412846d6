/*
 * Turns a file command into a stored command request for AutoMapper. The command's runtime type
 * name identifies the request, and the whole command object is serialized to JSON. The request is
 * stamped with the current UTC time and linked to the virtual file's internal name. The serializer
 * settings are built once per converter instance and reused for every conversion.
 */
using AutoMapper;

using Newtonsoft.Json;

using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Data.Entities;

using System;

namespace IxreVex.Client.Core.Mapping
{
    public class GenericCommandConverter : ITypeConverter<BaseFileCommand, CommandRequest>
    {
        private readonly Newtonsoft.Json.JsonSerializerSettings _jsonSettings;

        public GenericCommandConverter()
        {

            // Ignoring reference loops makes Newtonsoft skip back-references in a cyclic command
            // graph instead of throwing during serialization.
            _jsonSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
            };
        }

        public CommandRequest Convert(BaseFileCommand source, CommandRequest destination, ResolutionContext context)
        {
            // The destination argument is not used; a new request is built each time.
            // GetType().Name yields the concrete derived class name, not BaseFileCommand. A null
            // Dto or RfVirtualFile throws NullReferenceException.
            return new CommandRequest
            {
                CommandName = source.GetType().Name,
                RequestJson = JsonConvert.SerializeObject(source, _jsonSettings),
                CreationDate = DateTime.UtcNow,
                LocalVirtualFileId = source.Dto.RfVirtualFile.InternalName
            };
        }
    }
}
