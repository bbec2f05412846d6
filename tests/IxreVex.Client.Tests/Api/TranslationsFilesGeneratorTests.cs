using System.Reflection;
using System.Runtime.Loader;
using System.Xml.Linq;
using IxreVex.Client.Common.Helpers;

namespace IxreVex.Client.Tests.Api;

public class TranslationsFilesGeneratorTests
{
    // The generator finds the solution folder by walking up from IxreVex.Client.Common.dll, so it
    // runs from a copy of its two assemblies placed inside a temp solution folder.
    private class GeneratorLoadContext(string folder) : AssemblyLoadContext(isCollectible: true)
    {
        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(folder, name.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    [Fact]
    public void LanguageFileBecomesReswPerLanguageAndManifestLanguages()
    {
        var solution = Path.Combine(TestEnvironment.AppFolder, "generator-" + Guid.NewGuid().ToString("N"));
        var exeFolder = Directory.CreateDirectory(Path.Combine(solution, "IxreVex.Client.Windows.New")).FullName;
        var generatorFolder = Path.Combine(solution, "PreBuildExes", "IxreVex.Client.TranslationsFilesGenerator");
        var winUiFolder = Directory.CreateDirectory(Path.Combine(solution, "Presentation", "IxreVex.Client.WinUI")).FullName;
        Directory.CreateDirectory(Path.Combine(generatorFolder, "Language"));
        Directory.CreateDirectory(Path.Combine(generatorFolder, "Templates"));
        File.WriteAllText(Path.Combine(generatorFolder, "Language", "Language2.xml"),
            "<Labels><LanguageLabel><Label>l_yes</Label><en>Yes</en><cz>Ano</cz></LanguageLabel>" +
            "<LanguageLabel><Label>l_no</Label><en>No</en></LanguageLabel></Labels>");
        File.WriteAllText(Path.Combine(generatorFolder, "Templates", "ResourceTemplate.resw"), "<root />");
        XNamespace ns = "http://schemas.microsoft.com/appx/manifest/foundation/windows10";
        var manifestPath = Path.Combine(winUiFolder, "Package.appxmanifest");
        new XDocument(new XElement(ns + "Package", new XElement(ns + "Resources",
            new XElement(ns + "Resource", new XAttribute("Language", "x-generate"))))).Save(manifestPath);
        var generatorAssembly = typeof(IxreVex.Client.TranslationsFilesGenerator.App).Assembly.Location;
        File.Copy(generatorAssembly, Path.Combine(exeFolder, Path.GetFileName(generatorAssembly)));
        File.Copy(typeof(FilePaths).Assembly.Location, Path.Combine(exeFolder, Path.GetFileName(typeof(FilePaths).Assembly.Location)));

        var context = new GeneratorLoadContext(exeFolder);
        context.LoadFromAssemblyPath(Path.Combine(exeFolder, Path.GetFileName(generatorAssembly))).EntryPoint!.Invoke(null, [Array.Empty<string>()]);
        context.Unload();

        var strings = Path.Combine(winUiFolder, "Strings");
        var czech = XDocument.Load(Path.Combine(strings, "cs", "Resources.resw")).Root!.Elements("data").ToList();
        Assert.Equal("l_yes", Assert.Single(czech).Attribute("name")!.Value);
        Assert.Equal("Ano", czech[0].Element("value")!.Value);
        Assert.Equal(2, XDocument.Load(Path.Combine(strings, "en", "Resources.resw")).Root!.Elements("data").Count());
        var languages = XDocument.Load(manifestPath).Descendants(ns + "Resource").Select(r => r.Attribute("Language")!.Value);
        Assert.Equal(["en", "cs"], languages);
    }
}
