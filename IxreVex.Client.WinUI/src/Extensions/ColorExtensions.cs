/*
 * SkiaSharp color helpers. One method moves a color toward white. The other builds a palette by
 * stepping the hue around the color wheel from a base color. Both return new colors and keep the
 * input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SkiaSharp;

namespace IxreVex.Client.WinUI.Extensions
{
    public static class ColorExtensions
    {
        public static SKColor Lighten(this SKColor color, float factor)
        {
            // Each channel moves toward 255 by factor times its own normalized value, so bright
            // channels lighten more and a zero channel stays zero. For example, Red 128 with
            // factor 1 gives 128 + 127 × 0.502 ≈ 191.75, which the cast truncates to 191. Alpha is
            // copied unchanged.
            float rNormalized = color.Red / 255f;
            float gNormalized = color.Green / 255f;
            float bNormalized = color.Blue / 255f;

            return new SKColor(
                (byte)(color.Red + (255 - color.Red) * (factor * rNormalized)),
                (byte)(color.Green + (255 - color.Green) * (factor * gNormalized)),
                (byte)(color.Blue + (255 - color.Blue) * (factor * bNormalized)),
                color.Alpha);
        }
       /// <summary>
       /// Only the base hue is used; saturation and brightness are fixed at 100%, so the base
       /// color's own saturation and value are discarded.
       /// </summary>
       public static List<SKColor> GenerateColorPalette(this SKColor baseColor, int numberOfColors, int distance)
        {
           // Convert base color to HSB
            var baseHue = baseColor.Hue;

            // Initialize saturation and brightness
            float saturation = 1.0f;
            float brightness = 1.0f;

           List<SKColor> colors = new List<SKColor>();

            // Rotate the base color
            float hue = baseHue;
            // Hue i is (baseHue + i × distance) mod 360, truncated to int. For example, base hue
            // 10 with distance 120 and three colors gives hues 10, 130 and 250. A count of zero or
            // less returns an empty list.
            for (int i = 0; i < numberOfColors; i++)
            {
                // Create SKColor from HSB values
                SKColor color = SKColor.FromHsv((int)((hue + i * distance) % 360), saturation*100, brightness*100);

                // Add the color to the list
                colors.Add(color);
            }

            return colors;
        }


    }
}
