/*
 * Produces the XML configuration text handed to the installer tool. It builds one install document
 * from an InstallConfig and two removal documents: one for everything and one for listed product
 * IDs. Every document carries the same Display and Property elements. Each is serialised the same
 * way, as the declaration line followed by the indented root element.
 */
using System.Xml.Linq;
using LanraVio.Models;

namespace LanraVio.Services;

public static class OdtXmlGenerator
{
    /// <summary>
    /// Expects config.Edition to be set, because its ProductId and Channel are read directly.
    /// </summary>
    public static string Generate(InstallConfig config)
    {
        var product = new XElement("Product",
            new XAttribute("ID", config.Edition.ProductId));

        if (!string.IsNullOrWhiteSpace(config.ProductKey))
        {
            // Dashes are stripped before trimming, so " AB-CD " becomes "ABCD". A blank key adds
            // no PIDKEY at all.
            product.Add(new XAttribute("PIDKEY", config.ProductKey.Replace("-", "").Trim()));
        }

        product.Add(new XElement("Language", new XAttribute("ID", config.Language)));

        // Adds one ExcludeApp element per id, in list order; an empty list adds none.
        foreach (var appId in config.ExcludedApps)
        {
            product.Add(new XElement("ExcludeApp", new XAttribute("ID", appId)));
        }

        var add = new XElement("Add",
            new XAttribute("OfficeClientEdition", config.Architecture),
            new XAttribute("Channel", config.Edition.Channel),
            product
        );

        var root = new XElement("Configuration",
            add,
            new XElement("Display", new XAttribute("Level", "Full"), new XAttribute("AcceptEULA", "TRUE")),
            new XElement("Property", new XAttribute("Name", "FORCEAPPSHUTDOWN"), new XAttribute("Value", "TRUE"))
        );

        var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), root);

        // XDocument.ToString omits the declaration, so the declaration is written out separately
        // and joined with a newline.
        return doc.Declaration?.ToString() + "\n" + doc.Root?.ToString();
    }

    public static string GenerateRemoveAll()
    {
        var root = new XElement("Configuration",
            new XElement("Remove", new XAttribute("All", "TRUE")),
            new XElement("Display", new XAttribute("Level", "Full"), new XAttribute("AcceptEULA", "TRUE")),
            new XElement("Property", new XAttribute("Name", "FORCEAPPSHUTDOWN"), new XAttribute("Value", "TRUE"))
        );

        var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        return doc.Declaration?.ToString() + "\n" + doc.Root?.ToString();
    }

    public static string GenerateRemoveProducts(string[] productIds)
    {
        // An empty array gives an empty Remove element.
        var remove = new XElement("Remove");
        foreach (var id in productIds)
        {
            remove.Add(new XElement("Product", new XAttribute("ID", id)));
        }

        var root = new XElement("Configuration",
            remove,
            new XElement("Display", new XAttribute("Level", "Full"), new XAttribute("AcceptEULA", "TRUE")),
            new XElement("Property", new XAttribute("Name", "FORCEAPPSHUTDOWN"), new XAttribute("Value", "TRUE"))
        );

        var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        return doc.Declaration?.ToString() + "\n" + doc.Root?.ToString();
    }
}
