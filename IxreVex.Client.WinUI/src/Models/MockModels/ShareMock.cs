/*
 * Extends Share with a space-usage record and formats the used share of total space as a
 * percentage string.
 */
using System.Diagnostics.CodeAnalysis;

namespace IxreVex.Client.WinUI.Models.MockModels;

using IxreVex.Client.Data.Entities;

public class ShareMock : Share
{
    public ShareMock(string name, SpaceUsageMock spaceUsage)
    {
        SpaceUsage = spaceUsage;
        Name = name;
    }

    public string UsedSpacePercentage
    {
        get
        {
            // Neither a missing usage record nor a zero total yields a value; both throw instead.
            if (SpaceUsage == null)
            {
                throw new InvalidOperationException("Space Usage was null");
            }

            if (SpaceUsage.TotalSpaceInBytes == 0)
            {
                throw new DivideByZeroException("SpaceUsage.TotalSpace was 0");
            }

            // Casting to double before multiplying keeps the "× 100" from overflowing long; e.g.
            // used 250, total 1000 gives "25.00%".
            return $"{((double)SpaceUsage.UsedSpaceInBytes * 100) / (double)SpaceUsage.TotalSpaceInBytes:F2}%";
        }
    }

    public SpaceUsageMock SpaceUsage { get; private set; }
}
