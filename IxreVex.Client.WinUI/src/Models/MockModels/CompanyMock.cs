/*
 * Plain model holding a company's ID and name as settable strings.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.WinUI.Models.MockModels;

public class CompanyMock
{
    public string ID { get; set; }
    public string Name { get; set; }
}
