/*
 * Decides whether the per-language resource files need rebuilding and, if so, runs both generators
 * in order. A rebuild happens when the strings folder is missing or FileCompare.CheckIfOlder
 * returns true for it against Language2.xml. The translations step runs first, and the list of
 * languages it returns is passed to the manifest step.
 */
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.TranslationsFilesGenerator.Interfaces;

namespace IxreVex.Client.TranslationsFilesGenerator
{
    public class App
    {
        readonly ITranslationsFilesGenerator _translationsFilesGenerator;
        readonly IPackageAppxManifestGenerator _packageAppxManifestGenerator;

        public App(ITranslationsFilesGenerator translationFilesGenerator, IPackageAppxManifestGenerator packageAppxManifestGenerator)
        {
            _translationsFilesGenerator = translationFilesGenerator;
            _packageAppxManifestGenerator = packageAppxManifestGenerator;
        }

        public async Task Run()
        {
            string solutionFolder = FilePaths.GetSolutionFolderPath();

            string stringsFolderPath = FilePaths.GetStringsFolderPath();

            string languageFilePath = Path.Combine($"{solutionFolder}", "PreBuildExes", "IxreVex.Client.TranslationsFilesGenerator", "Language", "Language2.xml");

            bool generatePropFiles = !Directory.Exists(stringsFolderPath);

            // The comparison is only made once the strings folder is known to exist; a missing
            // folder already forces a rebuild.
            if (!generatePropFiles)
            {
                generatePropFiles = await FileCompare.CheckIfOlder(stringsFolderPath, languageFilePath);
            }

            if (generatePropFiles)
            {
                var languagesEnabled = await _translationsFilesGenerator.GenerateTranslationsFiles(languageFilePath, stringsFolderPath);
                // The translations generator returns null from its catch block, so after a failed
                // run the manifest is left as it is.
                if (languagesEnabled != null)
                {
                    await _packageAppxManifestGenerator.GenerateLanguageResources(languagesEnabled);
                }
            }
        }
    }
}
