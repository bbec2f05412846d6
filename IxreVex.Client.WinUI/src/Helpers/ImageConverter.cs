using System;
using System.Text.RegularExpressions;

namespace IxreVex.Client.WinUI.Helpers
{
    /// <summary>
    /// Decodes base64 image data URIs whose type is png, jpg, jpeg, gif, bmp or webp.
    /// </summary>
    public static class ImageConverter
    {
        /// <summary>
        /// The pattern is anchored at both ends and captures the whole payload after "base64,".
        /// Bare base64 without the data URI prefix is rejected.
        /// </summary>
        private static readonly Regex DataUriPattern = new Regex(@"^data:image\/(?:png|jpg|jpeg|gif|bmp|webp);base64,(.+)$", RegexOptions.Compiled);

        /// <summary>
        /// Converts a base64 string to a byte array representing the image.
        /// </summary>
        /// <param name="base64String">Base64 string with the image data.</param>
        /// <returns>Byte array of the image.</returns>
        /// <exception cref="ArgumentException">Thrown if the base64String is null or empty.</exception>
        /// <exception cref="FormatException">Thrown if the base64String is not a valid base64 data URI.</exception>
        public static byte[] GetImageBytesFromBase64String(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
            {
                throw new ArgumentException("The base64 string is null or empty.", nameof(base64String));
            }

            var match = DataUriPattern.Match(base64String);
            if (!match.Success)
            {
                throw new FormatException("The provided string is not a valid Base64 image data URI.");
            }

            string base64Data = match.Groups[1].Value;
            // The captured text may still be malformed base64, in which case
            // Convert.FromBase64String throws FormatException.
            return Convert.FromBase64String(base64Data);
        }
    }
}
