/*
 * Saves objects as JSON, written to disk as Base64 of the UTF-16 text. Read and Save both make
 * sure the folder and file exist first, seeding a new file with an empty JSON object. As a result,
 * reading a file that never existed yields an empty object rather than a missing-file error.
 */
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IxreVex.Client.Infrastructure.Services;

public class EncodedFileService : IEncodedFileService
{
    public T Read<T>(string folderPath, string fileName)
    {
        var filePath = CreateFileIfNonExistent(folderPath, fileName);
        var encodedContent = ReadDataFromEncodedFile(filePath);
        var content = Json.ToObject<T>(encodedContent);
        return content ?? throw new InvalidOperationException("settings content is not serializeable");
    }

    public void Save<T>(string folderPath, string fileName, T content)
    {
        if (content == null)
        {
            throw new ArgumentNullException(nameof(content), "content can not be null");
        }

        var filePath = CreateFileIfNonExistent(folderPath, fileName);
        var encodedContent = Json.Stringify(content);
        // The file seeded by CreateFileIfNonExistent is overwritten at once with the real content.
        WriteDataToEncodedFile(filePath, encodedContent);
    }

    public void Delete(string folderPath, string fileName)
    {
        var filePath = System.IO.Path.Combine(folderPath, fileName);

        // A missing file is ignored, so deleting twice does not throw.
        if (fileName != null && File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }

    private static string CreateFileIfNonExistent(string folderPath, string fileName)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        var filePath = System.IO.Path.Combine(folderPath, fileName);

        if (!File.Exists(filePath))
        {
            // Example: "{}" becomes the UTF-16 bytes 7B 00 7D 00 and is written as "ewB9AA==".
            var content = Json.Stringify(new Dictionary<string, object>());
            WriteDataToEncodedFile(filePath, content);
        }

        return filePath;
    }

    private static string ReadDataFromEncodedFile(string filePathAndName)
    {
        var encodedBytes = Convert.FromBase64String(File.ReadAllText(filePathAndName));
        // Encoding.Unicode is UTF-16 little-endian and must match WriteDataToEncodedFile; text
        // that is not valid Base64 makes FromBase64String throw.
        return Encoding.Unicode.GetString(encodedBytes);
    }

    private static void WriteDataToEncodedFile(string filePathAndName, string content)
    {
        var encodedContent = Convert.ToBase64String(Encoding.Unicode.GetBytes(content));
        File.WriteAllText(filePathAndName, encodedContent);
    }
}
