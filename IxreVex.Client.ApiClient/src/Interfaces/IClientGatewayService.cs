/*
 * Declares the asynchronous gateway calls for shares, companies, users, the full profile,
 * catch-up, public links, devices and virtual files. Each method takes the domain as an argument
 * on every call instead of fixing it in the implementation, and returns a DTO or a list of DTOs.
 */
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.PublicLink;
using IxreVex.Client.Common.Models.DTOs.Shares;

namespace IxreVex.Client.ApiClient.Interfaces
{
    public interface IClientGatewayService
    {
        Task<List<ShareDto>> GetUserSharesAsync(string userId, bool includeAssociations, string domain);
        Task<List<CompanyDto>> GetUserCompaniesAsync(string userId, string domain);
        Task<UserDto> GetUserAsync(string userId, string domain);
        Task<ClientLoginDto> GetFullProfileAsync(string domain);
        Task<CatchupDto> CatchupAsync(string token, string shareId, long tickFrom, long tickTake, long tickStart, string domain);
        Task<PublicLinkResultDto> CreatePublicLinkAsync(CreatePublicLinkDto Dto, string domain);
        Task<List<DeviceDto>> GetUserDevices(string domain, string userId);
        Task<VirtualFileDto> GetVirtualFileAsync(string domain, string shareId, string virtualFileId);
    }
}
