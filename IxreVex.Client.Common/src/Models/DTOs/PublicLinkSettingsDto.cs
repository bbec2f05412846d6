/*
 * Holds one flag telling whether public links are enabled; CompanyDto carries it.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class PublicLinkSettingsDto
{
    public bool Enabled { get; set; }
}
