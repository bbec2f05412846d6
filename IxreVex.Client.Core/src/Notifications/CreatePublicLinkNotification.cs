/*
 * Data for a public-link request. Domain and ShouldOpen must be set at creation; the file, company
 * settings and clipboard flag are optional.
 */
using MediatR;
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Core.Controls.Notifications;

public class CreatePublicLinkNotification : INotification
{
    public required string Domain { get; set; }
    public required bool ShouldOpen { get; set; }
    public VirtualFileDto VirtualFile { get; set; }
    public CompanyDto CompanySettings { get; set; }
    public bool CreatePublicLinkInClipboard { get; set; }
}
