/*
 * Collects the application's log files into a timestamped zip archive in a chosen folder. Log
 * subfolders are copied into a fresh temporary folder first, that folder is zipped, and the
 * temporary copy is deleted in all cases. The product name from the skinning configuration, read
 * once in the constructor, prefixes the archive name. Errors are logged and reported as a null
 * result rather than thrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IxreVex.Client.Common.Configuration;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Services;
public class ZipFileService : IZipFileService
{
    private readonly ILogger<ZipFileService> _logger;
    private readonly IOptions<LogFilesFolder> _logsConfig;
    private readonly string PROVIDER;

    public ZipFileService(
        ILogger<ZipFileService> _logger,
        IOptions<LogFilesFolder> _logsConfig)
    {
        this._logger = _logger;
        this._logsConfig = _logsConfig;
        // Loaded once, so a skinning change after construction does not rename later archives.
        PROVIDER = SkinningService.LoadConfig().ProductName;
    }

    public Task<string> CreateZipFileFromLogs(string zipFilePath)
    {
        // The UTC timestamp uses hyphens in place of colons, which Windows file names cannot
        // contain; two calls within the same second produce the same name, and CreateFromDirectory
        // then fails because the archive already exists.
        string zipFileName = Path.Combine(zipFilePath, $"{PROVIDER}_Logs_{DateTime.UtcNow:yyyy-MM-ddTHH-mm-ss}.zip");
        string logFilesPath = Path.Combine(FilePaths.GetLocalUserApplicatonFolderPath(), _logsConfig.Value.ParentFolder);
        string tempFolder = "";

        try
        {
            _logger.LogInformation("Zipping process started...");

            // Zipping a copy rather than the live folder avoids failures on log files still held
            // open by the running logger.
            tempFolder = CopyLogFilesToTempFolder(logFilesPath);

            ZipFile.CreateFromDirectory(tempFolder, zipFileName);

            _logger.LogInformation("Zipping finished to " + zipFileName);

            return Task.FromResult(zipFilePath);
        }
        catch (Exception e)
        {
            _logger.LogError("Error while creating logs compressed archive: " + e.Message, e);
            return Task.FromResult<string>(null);
        }
        finally
        {
            // Runs after both success and failure, so temporary copies do not accumulate.
            DeleteTempFolder(tempFolder);
        }
    }

    private static void DeleteTempFolder(string tempFolder)
    {
        if (tempFolder == null) return;
        // The existence check also covers the empty starting value, which does not name a real
        // folder.
        if (Directory.Exists(tempFolder))
            Directory.Delete(tempFolder, true);
    }

    private static string CopyLogFilesToTempFolder(string logFilesPath)
    {
        // A random name avoids collisions with other runs in the shared temp directory.
        string tempFolderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        if (!Directory.Exists(tempFolderPath))
            Directory.CreateDirectory(tempFolderPath);

        // Only the immediate subfolders are walked, as nothing is enqueued inside the loop; files
        // directly in logFilesPath and folders nested deeper are not copied.
        Queue<string> directories = new(Directory.EnumerateDirectories(logFilesPath));

        while (directories.Count > 0)
        {
            var directory = directories.Dequeue();

            string tempDirectoryPath = Path.Combine(tempFolderPath, Path.GetFileName(directory));

            if (!Directory.Exists(tempDirectoryPath))
                Directory.CreateDirectory(tempDirectoryPath);

            var directoryInfo = new DirectoryInfo(directory);
            var fileInfos = directoryInfo.GetFiles();

            foreach (var fileInfo in fileInfos)
            {
                // Overwrite is allowed in case two source folders share a name and map to the same
                // temporary folder.
                File.Copy(fileInfo.FullName, Path.Combine(tempDirectoryPath, fileInfo.Name), true);
            }
        }

        return tempFolderPath;
    }
}
