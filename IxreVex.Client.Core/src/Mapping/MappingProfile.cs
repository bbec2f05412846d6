using AutoMapper;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Data.Entities;
using Vanara.PInvoke;

namespace IxreVex.Client.Core.Mapping;

/// <summary>
/// The maps the handlers use between the local entities, the server DTOs, placeholders and queued
/// commands. Members with the same name map by themselves.
/// </summary>
public class MappingProfile : Profile
{
    public MappingProfile()
    {
        CreateMap<SessionEvent, SessionEventDto>();

        // The server names a file by InternalName and its parent by ParrentId; UploadName changes
        // with each uploaded version.
        CreateMap<VirtualFileDto, VirtualFile>()
            .ForMember(d => d.Id, o => o.MapFrom(s => s.InternalName))
            .ForMember(d => d.ParentId, o => o.MapFrom(s => s.ParrentId))
            .ForMember(d => d.IsLocked, o => o.MapFrom(s => s.FileLock != null && s.FileLock.IsLocked))
            .ForMember(d => d.LockedBy, o => o.MapFrom(s => s.FileLock.LockedBy))
            .ForMember(d => d.VersionId, o => o.MapFrom(s => s.UploadName));
        CreateMap<VirtualFile, VirtualFileDto>()
            .ForMember(d => d.InternalName, o => o.MapFrom(s => s.Id))
            .ForMember(d => d.ParrentId, o => o.MapFrom(s => s.ParentId))
            .ForMember(d => d.FileLock, o => o.MapFrom(s => new FileLockDto { IsLocked = s.IsLocked, LockedBy = s.LockedBy }))
            .ForMember(d => d.UploadName, o => o.MapFrom(s => s.VersionId))
            .ForMember(d => d.ShareTick, o => o.Ignore());

        CreateMap<ShareDto, Share>()
            .ForMember(d => d.SharedVirtualFileId, o => o.MapFrom(s => s.VirtualFileId))
            .ForMember(d => d.Tick, o => o.MapFrom(s => s.ShareTick))
            .ForMember(d => d.CreateTime, o => o.MapFrom(s => s.TimeStamps.CreateTime))
            .ForMember(d => d.UpdateTime, o => o.MapFrom(s => s.TimeStamps.UpdateTime))
            .ForMember(d => d.DeleteTime, o => o.MapFrom(s => s.TimeStamps.DeleteTime))
            .ForMember(d => d.DiskUsage, o => o.MapFrom(s => s.SpaceUsage.DiskUsage))
            .ForMember(d => d.Company, o => o.Ignore());
        CreateMap<Share, ShareViewModelDto>()
            .ForMember(d => d.UsedForTotalSpace, o => o.MapFrom(s => s.ParentShareId == null));

        CreateMap<CompanyDto, Company>();
        CreateMap<UserDto, User>().ReverseMap();

        CreateMap<VirtualFile, Placeholder>()
            .ForMember(d => d.RelativeFileName, o => o.MapFrom(s => s.PublicName))
            .ForMember(d => d.FileSize, o => o.MapFrom(s => s.EndOfFile))
            .ForMember(d => d.FileAttributes, o => o.MapFrom(s => (FileFlagsAndAttributes)s.Attributes));
        // A share is the folder at the top of the drive.
        CreateMap<Share, Placeholder>()
            .ForMember(d => d.RelativeFileName, o => o.MapFrom(s => s.Name))
            .ForMember(d => d.FileAttributes, o => o.MapFrom(s => (FileFlagsAndAttributes)FileAttributes.Directory))
            .ForMember(d => d.CreationTime, o => o.MapFrom(s => DateTime.Now))
            .ForMember(d => d.LastWriteTime, o => o.MapFrom(s => DateTime.Now))
            .ForMember(d => d.LastAccessTime, o => o.MapFrom(s => DateTime.Now));

        // Serves every file command (upload, delete, rename, move) queued for replay.
        CreateMap<BaseFileCommand, CommandRequest>().ConvertUsing<GenericCommandConverter>();
    }
}
