/*
 * Stores typed objects as JSON text files and saves Base64 images, addressing each file by a
 * folder path and file name. Read and Save use Newtonsoft.Json over File IO, creating the folder
 * on save; the image path goes through the WinRT StorageFolder API instead. Only
 * SaveBase64ImageAsync catches and logs errors; the other members let IO and JSON exceptions reach
 * the caller.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;

namespace IxreVex.Client.Infrastructure.Services;

public class FileService : IFileService
{
    private readonly ILogger<FileService> _logger;

    public FileService(ILogger<FileService> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public T Read<T>(string folderPath, string fileName)
    {
        var filePath = Path.Combine(folderPath, fileName);
        // A missing file yields default(T), which is null for reference types and zero or false
        // for value types, instead of throwing.
        return !File.Exists(filePath) ? default : JsonConvert.DeserializeObject<T>(File.ReadAllText(filePath));
    }

    public void Save<T>(string folderPath, string fileName, T content)
    {
        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);

        var serializedContent = JsonConvert.SerializeObject(content);

        var path = Path.Combine(folderPath, fileName);
        // WriteAllText overwrites any existing file with the new JSON.
        File.WriteAllText(path, serializedContent, Encoding.UTF8);
    }

    public void Delete(string folderPath, string fileName)
    {
        var path = Path.Combine(folderPath, fileName);
        // A missing file is ignored, so deleting twice is harmless.
        if (fileName is not null && File.Exists(path))
            File.Delete(path);
    }

    public async Task SaveBase64ImageAsync(string folderPath, string fileName, string base64String)
    {
        try
        {
            // Extract the image part if it's in the following format: data:image/png;base64,<imagebase64string>
            var parts = base64String.Split(',');
            // Taking the last comma-separated part handles both forms:
            // "data:image/png;base64,AAAA" gives "AAAA", and a plain Base64 string with no comma
            // is used whole.
            var imageData = parts[parts.Length - 1];
            var imageBytes = Convert.FromBase64String(imageData);

            // ensure that folder is exists
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            // The folder is created first because GetFolderFromPathAsync fails for a path that
            // does not exist.
            var folder = await StorageFolder.GetFolderFromPathAsync(folderPath);

            // create a file in the specified folder with the filename
            var file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

            await FileIO.WriteBytesAsync(file, imageBytes);

        }
        catch (Exception e)
        {
            // Failures are logged but not rethrown, so callers cannot tell from the task whether
            // the image was written.
            _logger.LogError($"File_Service: Failed to save base64 image \"{fileName}\" to folder \"{folderPath}\". Message: {e.Message}.", e);
        }
    }
}
