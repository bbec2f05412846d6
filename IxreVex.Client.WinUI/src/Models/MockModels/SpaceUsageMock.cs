/*
 * Pair of total and used byte counts, set once in the constructor and stored exactly as given.
 */
namespace IxreVex.Client.WinUI.Models.MockModels
{
    public class SpaceUsageMock
    {
        public SpaceUsageMock(long totalSpace, long usedSpace)
        {
            TotalSpaceInBytes = totalSpace;
            UsedSpaceInBytes = usedSpace;
        }

        public long TotalSpaceInBytes { get; private set; }
        public long UsedSpaceInBytes { get; private set; }
    }
}
