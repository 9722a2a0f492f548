/*
 * Collects installed suites from the registry into a list of InstalledOffice entries, each one
 * preselected. Click-to-Run products come first, read from a single configuration key. MSI-style
 * entries follow, found by filtering the uninstall keys. Registry errors are swallowed, so a
 * failure yields fewer or no entries rather than an exception.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LanraVio.Models;
using Microsoft.Win32;

namespace LanraVio.Services;

public static class OfficeDetector
{
    public static List<InstalledOffice> Detect()
    {
        var results = new List<InstalledOffice>();
        DetectClickToRun(results);
        DetectMsi(results);
        return results;
    }

    private static void DetectClickToRun(List<InstalledOffice> results)
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration");
            if (key == null) return;

            // ProductReleaseIds is a comma-separated list. Each non-empty id becomes its own entry
            // sharing one reported version, so "A, B," gives A and B.
            string? productIds = key.GetValue("ProductReleaseIds") as string;
            string? version = key.GetValue("VersionToReport") as string;

            if (string.IsNullOrEmpty(productIds)) return;

            foreach (var pid in productIds.Split(','))
            {
                var trimmed = pid.Trim();
                if (string.IsNullOrEmpty(trimmed)) continue;

                results.Add(new InstalledOffice
                {
                    DisplayName = $"Microsoft Office Click-to-Run ({trimmed})",
                    Version = version ?? "",
                    ProductCode = trimmed,
                    IsClickToRun = true,
                    IsSelected = true
                });
            }
        }
        catch { }
    }

    private static void DetectMsi(List<InstalledOffice> results)
    {
        // Both the native and the WOW6432Node uninstall trees are scanned, each inside its own
        // try. An error in one tree does not stop the other, though it ends the rest of that tree.
        string[] uninstallPaths =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        foreach (var path in uninstallPaths)
        {
            try
            {
                using var baseKey = Registry.LocalMachine.OpenSubKey(path);
                if (baseKey == null) continue;

                foreach (var subName in baseKey.GetSubKeyNames())
                {
                    using var subKey = baseKey.OpenSubKey(subName);
                    if (subKey == null) continue;

                    var displayName = subKey.GetValue("DisplayName") as string;
                    var publisher = subKey.GetValue("Publisher") as string;

                    // The publisher must contain "Microsoft" and the name must contain one of the
                    // two product phrases.
                    if (displayName == null || publisher == null) continue;
                    if (!publisher.Contains("Microsoft")) continue;
                    if (!displayName.Contains("Microsoft Office") && !displayName.Contains("Microsoft 365")) continue;

                    var version = subKey.GetValue("DisplayVersion") as string ?? "";

                    // Drops Click-to-Run entries whose name lacks "Microsoft Office", such as
                    // those matched only by "Microsoft 365".
                    if (displayName.Contains("Click-to-Run") && !displayName.Contains("Microsoft Office")) continue;

                    // A subkey name is kept as the product code only when it is a braced
                    // hex-and-dash string; any other name gives null.
                    var productCode = Regex.IsMatch(subName, @"^\{[0-9A-Fa-f\-]+\}$") ? subName : null;

                    results.Add(new InstalledOffice
                    {
                        DisplayName = displayName,
                        Version = version,
                        ProductCode = productCode,
                        IsClickToRun = false,
                        IsSelected = true
                    });
                }
            }
            catch { }
        }
    }
}
