/*
 * Turns a language XML made of LanguageLabel entries into one Resources.resw per language under
 * writePath and returns the converted language codes. It clears writePath, gathers every language
 * key, then fills a fresh copy of the template for each language. Any exception makes it return
 * null instead of propagating.
 */
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.TranslationsFilesGenerator.Interfaces;
using System.Xml.Linq;


namespace IxreVex.Client.TranslationsFilesGenerator.Generators
{
    public class TranslationsFilesGenerator : ITranslationsFilesGenerator
    {
        public async Task<List<string>> GenerateTranslationsFiles(string sourcePath, string writePath)
        {
            try
            {
                // Clearing the folder first lets the CreateNew file mode further down succeed on
                // reruns.
                if (Directory.Exists(writePath)) Directory.Delete(writePath, true);

                string solutionFolder = FilePaths.GetSolutionFolderPath();
                string templateFilePath = Path.Combine($"{solutionFolder}", "PreBuildExes", "IxreVex.Client.TranslationsFilesGenerator", "Templates", "ResourceTemplate.resw");

                // Main logic


                var xd = XDocument.Load(sourcePath);
                // Each LanguageLabel needs a Label child; every other child is one translation,
                // keyed by its element name. A missing Label, or two children with the same name
                // in one label, throws and leads to null.
                var languageLabels = xd.Descendants("LanguageLabel")
                    .Select(label => new
                    {
                        Label = label.Element("Label").Value,
                        Translations = label.Elements()
                            .Where(e => e.Name != "Label")
                            .ToDictionary(e => e.Name.LocalName, e => e.Value)
                    })
                    .ToList();


                // Distinct keeps the order of first appearance: labels with {en, fr} and {en, de}
                // give [en, fr, de].
                List<string> languages = languageLabels.SelectMany(l => l.Translations.Keys).Distinct().ToList();

                foreach (var lang in languages)
                {
                    string folderPath = Path.Combine(writePath, lang.ConvertLanguageCodeForMicrosoft());
                    Directory.CreateDirectory(folderPath);


                    // The template is reloaded for each language so that data elements from the
                    // previous language do not pile up.
                    XDocument document = XDocument.Load(templateFilePath);
                    foreach (var label in languageLabels)
                    {
                        // A label with no translation for this language is left out of that
                        // language's file.
                        if (label.Translations.TryGetValue(lang, out var translation))
                        {
                            document.Root.Add(new XElement("data",
                                new XAttribute("name", label.Label),
                                new XAttribute(XNamespace.Xml + "space", "preserve"),
                                new XElement("value", translation)));
                        }
                    }

                    // CreateNew throws if the file already exists, for example when two source
                    // codes convert to the same folder name, and the method then returns null.
                    // useAsync is set to true to match SaveAsync.
                    using (var stream = new FileStream(Path.Combine(folderPath, "Resources.resw"), FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, true))
                    {
                        await document.SaveAsync(stream, SaveOptions.None, default);
                    }

                }
                // The returned codes match the folder names, in the same order.
                return languages.Select(s => s.ConvertLanguageCodeForMicrosoft()).ToList();
            }
            catch
            {
                return null;
            }
        }
    }
}
