/*
 * Checks the install model without running any process. It covers the configuration XML built from
 * wizard choices and the removal XML for chosen products. It also covers which editions count as
 * disc-image installs, and when an image URL exists for an architecture.
 */
using System.Linq;
using LanraVio.Models;
using LanraVio.Services;
using Xunit;

namespace LanraVio.Tests;

public class InstallTests
{
    [Fact]
    public void WizardChoicesGiveTheConfigurationXmlThatTheInstallWrites()
    {
        // Filled the way the edition, config and key pages fill it.
        var config = new InstallConfig { Version = OfficeVersion.Office2021 };
        // Index 1 of the 2021 editions is expected to be the edition whose product ID is
        // ProPlus2021Volume, as the expected XML shows.
        config.Edition = OfficeEdition.GetEditions(config.Version)[1];
        config.Architecture = "32";
        config.Language = "de-de";
        config.ExcludedApps.AddRange(new[] { "Teams", "Lync" });
        config.ProductKey = "ABCDE-12345-FGHIJ-67890-KLMNO";

        // A 2021 edition goes through the deployment tool rather than a disc image.
        Assert.False(config.IsMsiInstall);
        // PIDKEY is expected without the key's dashes, and the excluded apps appear in the order
        // they were added. Line endings are normalised to \n so the comparison holds whichever
        // newline the generator writes.
        Assert.Equal(
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<Configuration>\n" +
            "  <Add OfficeClientEdition=\"32\" Channel=\"PerpetualVL2021\">\n" +
            "    <Product ID=\"ProPlus2021Volume\" PIDKEY=\"ABCDE12345FGHIJ67890KLMNO\">\n" +
            "      <Language ID=\"de-de\" />\n" +
            "      <ExcludeApp ID=\"Teams\" />\n" +
            "      <ExcludeApp ID=\"Lync\" />\n" +
            "    </Product>\n" +
            "  </Add>\n" +
            "  <Display Level=\"Full\" AcceptEULA=\"TRUE\" />\n" +
            "  <Property Name=\"FORCEAPPSHUTDOWN\" Value=\"TRUE\" />\n" +
            "</Configuration>",
            OdtXmlGenerator.Generate(config).Replace("\r\n", "\n"));

        // A key of only spaces must count as no key, so no PIDKEY attribute is written.
        config.ProductKey = "   ";
        Assert.DoesNotContain("PIDKEY", OdtXmlGenerator.Generate(config));
    }

    [Fact]
    public void RemovalXmlNamesEveryChosenClickToRunProduct()
    {
        var xml = OdtXmlGenerator.GenerateRemoveProducts(new[] { "O365ProPlusRetail", "VisioProRetail" });

        // Each product is expected as its own Product element inside Remove, in the order given.
        Assert.Contains(
            "<Remove>\n" +
            "    <Product ID=\"O365ProPlusRetail\" />\n" +
            "    <Product ID=\"VisioProRetail\" />\n" +
            "  </Remove>",
            xml.Replace("\r\n", "\n"));
        Assert.Contains("FORCEAPPSHUTDOWN", xml);
    }

    [Fact]
    public void Office2016ProfessionalPlusHasOnlyA64BitImage()
    {
        // The 2016 professional-plus edition has no 32-bit image, so asking for 32 gives a null
        // URL. With 64, the URL ends in .ISO. No 2024 edition may be a disc-image install.
        var editions = OfficeEdition.GetEditions(OfficeVersion.Office2016);
        var config = new InstallConfig
        {
            Version = OfficeVersion.Office2016,
            Edition = editions.Single(e => e.ProductId == "ProPlus2016Volume"),
            Architecture = "32"
        };

        Assert.True(config.IsMsiInstall);
        Assert.False(config.Edition.HasArchitecture("32"));
        Assert.Null(config.GetIsoUrl());

        config.Architecture = "64";
        Assert.EndsWith(".ISO", config.GetIsoUrl());
        Assert.All(OfficeEdition.GetEditions(OfficeVersion.Office2024), e => Assert.False(e.IsMsiInstall));
    }
}
