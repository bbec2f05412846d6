/*
 * Carries a domain event type, a company, and optional new, update and delete strings.
 */
using IxreVex.Client.Common.Enums.Shares;

namespace IxreVex.Client.Common.Models.DTOs.Shares;
public class DomainEventDto
{
    public string? Update { get; set; }
    public string? Company { get; set; }
    public DomainEventType DomainEventType { get; set; }
    public string? Delete { get; set; }
    public string? New { get; set; }
}
