using System;

namespace IxreVex.Client.WinUI.Helpers
{
    /// <summary>
    /// Formats byte counts as human-readable sizes using 1024-based units.
    /// </summary>
    public static class UnitConverter
    {

        /// <summary>
        /// Converts bytes to an appropriate size unit (B, KB, MB, GB) based on the value.
        /// </summary>
        /// <param name="bytes">Size in bytes.</param>
        /// <returns>String representation of the size with the appropriate unit.</returns>
        public static string ConvertToAppropriateSize(long bytes)
        {
            try
            {
                // Units are binary, so 1536 bytes prints "1.5 KB" and 1073741824 prints "1 GB".
                const double BytesToMB = 1024 * 1024;
                const double BytesToGB = BytesToMB * 1024;
                if (bytes >= BytesToGB)
                {
                    double gigaBytes = bytes / BytesToGB;
                    // "0.##" trims trailing zeros, giving "2 GB" rather than "2.00 GB". Output
                    // follows the current culture, so the decimal separator may be a comma.
                    return $"{gigaBytes:0.##} GB";
                }
                else if (bytes >= BytesToMB)
                {
                    double megaBytes = bytes / BytesToMB;
                    return $"{megaBytes:0.##} MB";
                }
                else if (bytes >= 1024)
                {
                    double kiloBytes = bytes / 1024.0;
                    return $"{kiloBytes:0.##} KB";
                }
                else
                {
                    // Values below 1024 stay in bytes, including negative values, which print with
                    // a minus sign.
                    return $"{bytes:0.##} B";
                }
            }
            catch (Exception)
            {

                return string.Empty;
            }
          
        }
        /// <summary>
        /// Converte un valore in byte in GB e lo restituisce come stringa con al massimo due cifre decimali.
        /// </summary>
        /// <param name="bytes">Il valore in byte da convertire.</param>
        /// <param name="decimalPlaces">Non utilizzato.</param>
        /// <returns>Una stringa rappresentante il valore convertito in GB.</returns>
        public static string FormatBytesToGBString(long bytes, int decimalPlaces = 2)
        {
            // Always reports in GB, even for tiny values, where 1048576 bytes shows as "0 GB".
            double gigaBytes = bytes / (1024.0 * 1024.0 * 1024.0);
            return $"{gigaBytes:0.##} GB";
        }

        public static double FormatBytesToMB(long bytes, int decimalPlaces = 2)
        {
            // Returns the raw MB value without rounding, for example 1572864 bytes gives 1.5.
            return bytes / (1024.0 * 1024.0);
        }
    }
}
