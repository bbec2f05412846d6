/*
 * Contract for writing a list of language tags into the app manifest.
 */
namespace IxreVex.Client.TranslationsFilesGenerator.Interfaces
{
    public interface IPackageAppxManifestGenerator
    {
        public Task GenerateLanguageResources(List<string> languages);
    }
}
