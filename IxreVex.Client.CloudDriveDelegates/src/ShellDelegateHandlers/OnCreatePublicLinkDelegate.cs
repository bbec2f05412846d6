/*
 * Handles a request to create a public link for a local file. It looks up the file's record by
 * path, checks that the record has a share with a domain, and finds the current user's companies
 * for that domain. It then publishes a CreatePublicLinkNotification and returns true; any failed
 * check logs and returns false.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Users;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.CloudDriveDelegates.ShellDelegateHandlers;

public class OnCreatePublicLinkDelegate: IOnCreatePublicLinkDelegate
        {
            private readonly ILogger<OnCreatePublicLinkDelegate> _logger;
            private readonly IMediator _mediator;
            private readonly IMapper _mapper;
            private readonly IAuthenticationService _authenticationService;
            
            public OnCreatePublicLinkDelegate(
                IMediator mediator,
                ILogger<OnCreatePublicLinkDelegate> logger,
                IMapper mapper,
                IAuthenticationService authenticationService)
            {
                _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
                _logger = logger ?? throw new ArgumentNullException(nameof(logger));
                _mapper = mapper;
                _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            }
            
            public async Task<bool> HandleCreatePublicLink(string relativeFilePath, bool createPublicLinkInClipboard)
            {
                 _logger.LogInformation("On create public link delegate for file: " + relativeFilePath); 
                
                // The lookup uses the path exactly as the caller passed it, with no normalisation.
                var virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery()
                { 
                    Path = relativeFilePath
                });
            
                if (virtualFile == null)
                {
                    _logger.LogInformation("Virtual file not found for path: " + relativeFilePath);

                    return false;
                }
            
                // The file is mapped to a DTO before the domain check, so the mapping also runs
                // for files that are then rejected.
                var virtualFileDto = _mapper.Map<VirtualFileDto>(virtualFile);   

                // The null-conditional also covers a record with no Share, so in both cases the
                // method returns false. Past this check, Share is known to be non-null.
                if (string.IsNullOrEmpty(virtualFile.Share?.Domain))
                {
                    _logger.LogInformation("Domain is null or empty for file: " + relativeFilePath);
        
                    return false;
                }
            
                var userId = await _authenticationService.GetUserId();
                var domain = virtualFile.Share.Domain;
                var companyId = virtualFile.Share.CompanyId;
            
                // Companies are looked up by user and domain, not by the share's CompanyId.
                // CompanyId is only used afterwards to choose one entry from the list.
                var companies = await _mediator.Send(new GetUserCompaniesQuery() 
                { 
                    UserId = userId,
                    Domain = domain,
                });

                // A null result and an empty list are handled the same way: no notification is
                // published.
                if (companies == null || !companies.Any())
                {
                    _logger.LogInformation($"No companies found for domain: {domain} and userId: {userId}");
                    return false;
                }
            
                // If no company in the list has the share's CompanyId, company is null, and the
                // notification still goes out with CompanySettings set to null.
                var company = companies.FirstOrDefault(c => c.Id == companyId);
                 
                await _mediator.Publish(new CreatePublicLinkNotification()
                {
                    Domain = domain,
                    ShouldOpen = true,
                    VirtualFile = virtualFileDto,
                    CompanySettings = company,
                    CreatePublicLinkInClipboard = createPublicLinkInClipboard
                });
        
                // True means only that the notification was published; it reports nothing about
                // what the notification's handlers did.
                return true;
            }
        }
