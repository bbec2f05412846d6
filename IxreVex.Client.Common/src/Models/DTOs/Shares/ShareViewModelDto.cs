namespace IxreVex.Client.Common.Models.DTOs.Shares;

/// <summary>
/// Display and edit state for one share in the share list.
/// </summary>
public class ShareViewModelDto
{
    public string? Id { get; set; }
    public string? CompanyName { get; set; }

    // Edited share name
    public string NewShareName { get; set; } = "";

    // Current share name
    public string? Name { get; set; }

    public long UsedSpaceInBytes { get; set; }
    public long TotalSpaceInBytes { get; set; }  
    /// <summary>
    /// Held as a whole number supplied by the caller, not computed from the two byte counts.
    /// </summary>
    public int UsedSpacePercentage { get; set; }

    /// <summary>
    /// A new snapshot is built on every read, so changes to the returned object are lost.
    /// </summary>
    public ShareSizeUsage ShareSizeUsage => new()
    {
        UsedSpaceInBytes = UsedSpaceInBytes,
        TotalSpaceInBytes = TotalSpaceInBytes,
        UsedSpacePercentage = UsedSpacePercentage
    };

    /// <summary>
    /// Empty until a colour is assigned.
    /// </summary>
    public string HexColor { get; set; } = string.Empty;
    public bool IsRename { get; set; }

    // Cloud + Pool shares = true, Also if there was no private share associated with the account
    public bool UsedForTotalSpace { get; set; }

    // If the share is a child folder, this property will have the ID of the parent share
    public string? ParentShareId { get; set; }

    // ID of the parent of parent share, regardless of permissions
    // Used for navigation purposes
    public string? ParentShareWithNoAccessId { get; set; }
}

/// <summary>
/// Used and total space for a share, with the percentage passed along as given.
/// </summary>
public class ShareSizeUsage
{
    public long UsedSpaceInBytes { get; set; }
    public long TotalSpaceInBytes { get; set; }
    public int UsedSpacePercentage { get; set; }
}
