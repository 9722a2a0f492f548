using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace LanraVio.Services;

/// <summary>
/// Reads and changes Office product keys through ospp.vbs, run by cscript; every call returns the
/// script's output.
/// </summary>
public class LicenseManager
{
    public string? OsppPath { get; private set; }

    /// <summary>
    /// Office 2016 to 2024 keep the script in Office16, under either Program Files folder.
    /// </summary>
    public bool FindOspp()
    {
        foreach (var folder in new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 })
        {
            var path = Path.Combine(Environment.GetFolderPath(folder), "Microsoft Office", "Office16", "OSPP.VBS");
            if (File.Exists(path))
            {
                OsppPath = path;
                return true;
            }
        }
        return false;
    }

    public Task<string> GetStatusAsync() => RunOsppAsync("/dstatus");

    public Task<string> InstallKeyAsync(string key) => RunOsppAsync($"/inpkey:{key}");

    public Task<string> ActivateAsync() => RunOsppAsync("/act");

    public Task<string> RemoveKeyAsync(string last5) => RunOsppAsync($"/unpkey:{last5}");

    /// <summary>
    /// Removes the key of every licence that the status lists, by its last five characters.
    /// </summary>
    public async Task<string> RemoveAllKeysAsync()
    {
        var entries = ParseLicenseEntries(await GetStatusAsync());
        if (entries.Count == 0) return "Nincs eltávolítható termékkulcs.";

        var outputs = new List<string>();
        foreach (var entry in entries)
        {
            outputs.Add(await RemoveKeyAsync(entry.Last5));
        }
        return string.Join(Environment.NewLine, outputs);
    }

    /// <summary>
    /// One entry per licence block of /dstatus output; a block starts at its LICENSE NAME line.
    /// </summary>
    public List<LicenseEntry> ParseLicenseEntries(string output)
    {
        var entries = new List<LicenseEntry>();
        LicenseEntry? current = null;

        foreach (var line in output.Split('\n'))
        {
            var colon = line.IndexOf(':');
            if (colon < 0) continue;
            var value = line.Substring(colon + 1).Trim();

            switch (line.Substring(0, colon).Trim())
            {
                case "LICENSE NAME":
                    current = new LicenseEntry { LicenseName = value };
                    entries.Add(current);
                    break;
                case "LICENSE DESCRIPTION" when current != null: current.Description = value; break;
                case "LICENSE STATUS" when current != null: current.Status = value; break;
                case "ERROR DESCRIPTION" when current != null: current.ErrorDescription = value; break;
                case "Last 5 characters of installed product key" when current != null: current.Last5 = value; break;
            }
        }
        return entries;
    }

    /// <summary>
    /// Runs ospp.vbs through cscript with one option, on a new runner per call.
    /// </summary>
    private Task<string> RunOsppAsync(string option) =>
        new ProcessRunner().RunAndCaptureAsync("cscript", $"//Nologo \"{OsppPath}\" {option}");
}

/// <summary>
/// One licence from ospp.vbs /dstatus.
/// </summary>
public class LicenseEntry
{
    public string LicenseName { get; set; }
    public string Status { get; set; }
    public string Description { get; set; }
    public string ErrorDescription { get; set; }
    public string Last5 { get; set; }
}
