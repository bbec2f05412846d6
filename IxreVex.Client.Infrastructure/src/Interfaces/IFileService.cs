/*
 * Contract for typed file storage in a folder plus saving an image supplied as a Base64 string.
 */
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Interfaces;

public interface IFileService
{
    T Read<T>(string folderPath, string fileName);

    void Save<T>(string folderPath, string fileName, T content);

    void Delete(string folderPath, string fileName);

    /// <summary>
    /// The Base64 text is decoded and written as raw bytes to folderPath/fileName.
    /// </summary>
    Task SaveBase64ImageAsync(string folderPath, string fileName, string base64String);
}
