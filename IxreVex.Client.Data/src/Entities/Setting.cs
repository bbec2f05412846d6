namespace IxreVex.Client.Data.Entities;

public class Setting
{
    public int Id { get; set; }
    public bool FirstRun { get; set; }
}
