using System.Collections.Generic;

using SkiaSharp;
using IxreVex.Client.WinUI.Extensions;

namespace IxreVex.Client.WinUI.Helpers
{
    /// <summary>
    /// Builds colour palettes from hex strings and converts SkiaSharp colours back to hex.
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// Generates a color palette based on a hex color value and a given number of colors.
        /// </summary>
        /// <param name="hexColor">The base hex color value.</param>
        /// <param name="numberOfColors">The number of colors to generate in the palette.</param>
        /// <param name="colorPaleteDinstance">The distance between colors in the color wheel.</param>
        /// <returns>A list of SKColor values representing the color palette.</returns>
        public static List<SKColor> GenerateColorPalette(string hexColor, int numberOfColors, int colorPaleteDinstance)
        {
            var skcolor = ColorFromHex(hexColor);

            // Zero or negative counts still yield a one-item list holding the parsed base colour,
            // never an empty list.
            if (numberOfColors > 0)
                return skcolor.GenerateColorPalette(numberOfColors, colorPaleteDinstance);
            else
                return new List<SKColor> { skcolor };
        }



        /// <summary>
        /// Generates a palette of hex color values from a base hex color.
        /// </summary>
        /// <param name="hexColor">The base hex color value.</param>
        /// <param name="numberOfColors">The number of hex colors to generate in the palette.</param>
        /// <param name="colorPaleteDinstance">The distance between colors in the color wheel.</param>
        /// <returns>A list of hex color values representing the color palette.</returns>
        public static List<string> GenerateHexColorPalette(string hexColor, int numberOfColors, int colorPaleteDinstance)
        {
            var hexPalette = new List<string>();

            // Generate the color palette using the GenerateColorPalette method
            var palette = GenerateColorPalette(hexColor, numberOfColors, colorPaleteDinstance);

            // Convert each SKColor in the palette to a hex color value and add it to the hexPalette list
            foreach (var color in palette)
            {
                // Each entry loses its alpha, because SKColorToHex writes only the red, green and
                // blue bytes.
                hexPalette.Add(SKColorToHex(color));
            }

            return hexPalette;
        }

        /// <summary>
        /// Converts a hexadecimal color string to a SKColor.
        /// </summary>
        /// <param name="hex">The hexadecimal color string to convert.</param>
        /// <returns>The SKColor represented by the hexadecimal string.</returns>
        private static SKColor ColorFromHex(string hex)
        {
            // Remove the '#' if it exists
            hex = hex.TrimStart('#');

            // Parse the hex string into a uint
            var hexInt = uint.Parse(hex, System.Globalization.NumberStyles.HexNumber);

            // Extract the ARGB components
            var a = (byte)((hexInt >> 24) & 0xFF);
            // A six-digit value such as "FF8800" has no alpha byte, so alpha reads as 0 and the
            // colour is fully transparent. Pass eight digits, for example "FFFF8800", for an
            // opaque colour.
            var r = (byte)((hexInt >> 16) & 0xFF);
            var g = (byte)((hexInt >> 8) & 0xFF);
            var b = (byte)(hexInt & 0xFF);

            // Create the SKColor
            return new SKColor(r, g, b, a);
        }

        /// <summary>
        /// Converts a SKColor to its hexadecimal representation.
        /// </summary>
        /// <param name="color">The SKColor to convert.</param>
        /// <returns>The hexadecimal representation of the SKColor.</returns>
        private static string SKColorToHex(SKColor color)
        {
            // Alpha is dropped, so hex from ColorFromHex does not round-trip: "80FF0000" becomes
            // "#FF0000".
            return $"#{color.Red:X2}{color.Green:X2}{color.Blue:X2}";
        }
    }
}
