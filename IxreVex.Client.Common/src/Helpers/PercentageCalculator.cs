namespace IxreVex.Client.Common.Helpers;

public static class PercentageCalculator
{
    /// <summary>
    /// Calculates the percentage based on the current progress (e.g., bytes read) and the total size.
    /// </summary>
    /// <param name="bytesRead">The amount of bytes read so far.</param>
    /// <param name="totalBytes">The total size in bytes, which cannot be zero.</param>
    /// <returns>The percentage as an integer (0 to 100).</returns>
    public static int CalculateProgressPercentage(long bytesRead, long totalBytes)
    {
        // A non-positive total or progress gives 0, and progress at or past the total gives 100,
        // so the division below only sees values from 0 to 99.
        if (totalBytes <= 0)
        {
            return 0;
        }

        if (bytesRead <= 0)
        {
            return 0;
        }

        if (bytesRead >= totalBytes)
        {
            return 100;
        }

        try
        {
            // Rounds down, so 999 of 1000 bytes shows 99, not 100.
            return (int)Math.Floor((double)bytesRead / totalBytes * 100);
        }
        catch (OverflowException)
        {
            return 100; // Assume the progress is complete if there's an overflow issue.
        }
        catch (Exception)
        {
            return 0;
        }
    }
}
