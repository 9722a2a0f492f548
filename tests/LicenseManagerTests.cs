/*
 * Feeds ParseLicenseEntries sample /dstatus text and checks the entries it builds. The sample
 * holds two licence blocks. Lines whose text before the colon is not a known label, such as
 * PRODUCT ID or ERROR CODE, are skipped.
 */
using LanraVio.Services;
using Xunit;

namespace LanraVio.Tests;

public class LicenseManagerTests
{
    private const string TwoLicences = @"---Processing--------------------------
---------------------------------------
PRODUCT ID: 00339-10000-00000-AA680
SKU ID: 85dd8b5f-eaa4-4af3-a628-cce9e77c9a03
LICENSE NAME: Office 19, Office19ProPlus2019VL_MAK_AE edition
LICENSE DESCRIPTION: Office 19, RETAIL(MAK) channel
BETA EXPIRATION: 01/01/1601
LICENSE STATUS:  ---LICENSED---
Last 5 characters of installed product key: 6MWKP
---------------------------------------
PRODUCT ID: 00340-00000-00000-AA482
SKU ID: 9caabccb-61b1-4b4b-8bec-d10a3c3ac2ce
LICENSE NAME: Office 16, Office16StandardVL_KMS_Client edition
LICENSE DESCRIPTION: Office 16, VOLUME_KMSCLIENT channel
BETA EXPIRATION: 01/01/1601
LICENSE STATUS:  ---NOTIFICATIONS---
ERROR CODE: 0xC004F074
ERROR DESCRIPTION: The Software Licensing Service reported that the product could not be activated.
Last 5 characters of installed product key: JNHVX
---------------------------------------
---------------------------------------
---Exiting-----------------------------
";

    [Fact]
    public void StatusOutputGivesOneEntryPerLicence()
    {
        // Replacing \n with \r\n mimics console output. The parser splits on \n but trims each
        // label and value, so the trailing \r must not reach any field.
        var entries = new LicenseManager().ParseLicenseEntries(TwoLicences.Replace("\n", "\r\n"));

        Assert.Equal(2, entries.Count);
        Assert.Equal("Office 19, Office19ProPlus2019VL_MAK_AE edition", entries[0].LicenseName);
        Assert.Equal("Office 19, RETAIL(MAK) channel", entries[0].Description);
        // Trim removes the two spaces after the colon, but the dashes stay part of the status.
        Assert.Equal("---LICENSED---", entries[0].Status);
        // The first block has no ERROR DESCRIPTION line, so that field stays null.
        Assert.Null(entries[0].ErrorDescription);
        Assert.Equal("6MWKP", entries[0].Last5);
        Assert.Equal("---NOTIFICATIONS---", entries[1].Status);
        Assert.Equal("The Software Licensing Service reported that the product could not be activated.", entries[1].ErrorDescription);
        Assert.Equal("JNHVX", entries[1].Last5);
    }

    [Fact]
    public void OutputWithNoKeyGivesNoEntry()
    {
        // No line of the no-key output contains a colon, so every line is skipped and the list
        // stays empty. With an empty list, RemoveAllKeysAsync returns its no-key message.
        Assert.Empty(new LicenseManager().ParseLicenseEntries(
            "---Processing--------------------------\r\n<No installed product keys detected>\r\n---Exiting-----------------------------\r\n"));
    }
}
