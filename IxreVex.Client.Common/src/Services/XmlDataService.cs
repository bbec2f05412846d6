/*
 * Resolves a path against the app's base directory and parses it as XML. It throws
 * FileNotFoundException with the full path when the file is absent.
 */
using System.Xml.Linq;

namespace IxreVex.Client.Common.Services;

public class XmlDataService
{
    public XDocument LoadXmlData(string relativePath)
    {
        string xmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);

        if (!File.Exists(xmlPath))
        {
            throw new FileNotFoundException($"XML file not found: {xmlPath}");
        }

        return XDocument.Load(xmlPath);
    }
}
