/*
 * Converts text to and from a compact storable form: the UTF-8 bytes are gzip-compressed and then
 * Base64-encoded, and DecompressString reverses those steps in the opposite order. Both methods
 * are static and hold no state, so a value survives a round trip only when it was produced by
 * CompressString.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace IxreVex.Client.Infrastructure.Helpers;
public static class DataProtection
{
    public static string CompressString(string input)
    {
        byte[] inputBytes = Encoding.UTF8.GetBytes(input);

        using var outputStream = new MemoryStream();
        // The inner using block must end before ToArray runs, because gzip writes its final block
        // and footer only when the stream is disposed; reading earlier would return a truncated
        // archive.
        using (var gzipStream = new GZipStream(outputStream, CompressionLevel.Optimal))
        {
            gzipStream.Write(inputBytes, 0, inputBytes.Length);
        }
        return Convert.ToBase64String(outputStream.ToArray());
    }

    public static string DecompressString(string compressedBase64)
    {
        // Input that is not Base64 throws FormatException here, and Base64 that is not gzip data
        // fails in the copy below.
        var compressedBytes = Convert.FromBase64String(compressedBase64);

        using var inputStream = new MemoryStream(compressedBytes);
        using var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress);
        using var outputStream = new MemoryStream();
        gzipStream.CopyTo(outputStream);
        return Encoding.UTF8.GetString(outputStream.ToArray());
    }
}
