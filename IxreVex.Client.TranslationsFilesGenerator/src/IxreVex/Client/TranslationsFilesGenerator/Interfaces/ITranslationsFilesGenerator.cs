/*
 * Contract for building per-language resource files from a source XML and returning the language
 * codes written.
 */
namespace IxreVex.Client.TranslationsFilesGenerator.Interfaces
{
    public interface ITranslationsFilesGenerator
    {
        Task<List<string>> GenerateTranslationsFiles(string sourcePath, string writePath);
    }
}
