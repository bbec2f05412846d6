namespace IxreVex.Client.WinUI.Models;

/// <summary>
/// A tab of the right panel or of the storage pie; Name is its resource key.
/// </summary>
public class TabItem
{
    public string Name { get; set; }

    public string HexColor { get; set; }

    public bool IsActive { get; set; }
}
