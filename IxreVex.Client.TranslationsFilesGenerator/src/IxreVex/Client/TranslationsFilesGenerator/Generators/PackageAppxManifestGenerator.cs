/*
 * Brings the Resources section of the WinUI project's Package.appxmanifest in line with a given
 * list of language tags. It loads the manifest and creates Resources under the root if it is
 * absent. It then removes Resource entries whose Language is not in the list, appends entries for
 * listed languages that are not yet present, and saves over the same file.
 */
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.TranslationsFilesGenerator.Interfaces;
using System.Xml.Linq;

namespace IxreVex.Client.TranslationsFilesGenerator.Generators
{
    //https://learn.microsoft.com/en-us/windows/apps/design/globalizing/use-language-tags-to-optimize-your-app-for-specific-languages#add-languages-to-your-app-manifest

    public class PackageAppxManifestGenerator : IPackageAppxManifestGenerator
    {
        public async Task GenerateLanguageResources(List<string> languages)
        {
            // related to app display name translation https://learn.microsoft.com/en-us/windows/apps/design/globalizing/use-language-tags-to-optimize-your-app-for-specific-languages#supporting-translations-of-your-apps-display-name

            string solutionFolder = FilePaths.GetSolutionFolderPath();
            string manifestFilePath = Path.Combine($"{solutionFolder}", "Presentation", "IxreVex.Client.WinUI", "Package.appxmanifest");
            XDocument manifest = XDocument.Load(manifestFilePath);
            // Names are built from the root's default namespace so that ns + "Resources" matches
            // the manifest's unprefixed elements; a bare name would match nothing.
            XNamespace ns = manifest.Root.GetDefaultNamespace();

            XElement resourcesElement = manifest.Root.Element(ns + "Resources");

            if (resourcesElement == null)
            {
                resourcesElement = new XElement(ns + "Resources");
                manifest.Root.Add(resourcesElement);
            }

            // This list is captured before any removal. That does not matter for the add step,
            // because removed tags are never in the requested list. Example: the manifest has
            // en-US and fr-FR and the list is [en-US, de-DE]; fr-FR is removed, de-DE is added,
            // and en-US is kept.
            List<string> existingLanguages = resourcesElement.Elements(ns + "Resource").Select(e => e.Attribute("Language")?.Value).Where(l => !string.IsNullOrEmpty(l)).ToList();

            // ToList takes a snapshot so that calling Remove does not disturb the lazy enumeration
            // of sibling elements.
            foreach (var resource in resourcesElement.Elements(ns + "Resource").ToList())
            {
                string lang = resource.Attribute("Language")?.Value;

                // Resource elements with no Language attribute are kept. Matching uses exact,
                // case-sensitive string equality.
                if (lang != null && !languages.Contains(lang))
                {
                    resource.Remove();
                }
            }

            foreach(string lang in languages)
            {
                if (!existingLanguages.Contains(lang))
                {
                    XElement newResource = new XElement(ns + "Resource");
                    newResource.SetAttributeValue("Language", lang);
                    resourcesElement.Add(newResource);
                }
            }

            // XDocument.Save is synchronous, so it runs on the thread pool to keep the method
            // awaitable.
            await Task.Run(() => manifest.Save(manifestFilePath));
        }
    }
}
