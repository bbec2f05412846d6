namespace IxreVex.Client.Infrastructure.Interfaces;

/// <summary>Interface for service that creates zip file</summary>
public interface IZipFileService
{
	/// <summary>
	/// Create a zip-file for sending to support.
	/// </summary>
	/// <returns>The path to the created file</returns>
	Task<string> CreateZipFileFromLogs(string zipFilePath);
}
