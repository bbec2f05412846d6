using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Data.Entities;

public class Company
{
    public string Id { get; set; }
    public string? Name { get; set; }
    public AssociationType AssociationType { get; set; }
}
