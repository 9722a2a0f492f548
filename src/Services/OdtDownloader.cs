using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanraVio.Services;

/// <summary>
/// Fetches the Office deployment tool into OdtFolder and runs its setup.exe with a configuration
/// XML, for installing and for removing Click-to-Run products.
/// </summary>
public class OdtDownloader
{
    public event Action<string>? StatusChanged;

    /// <summary>
    /// Microsoft's published address of the tool's self-extracting exe.
    /// </summary>
    public string DownloadUrl { get; set; } =
        "https://download.microsoft.com/download/2/7/A/27AF1BE6-DD20-4CB4-B154-EBAB8A7D4A7E/officedeploymenttool_18129-20030.exe";

    public string OdtFolder { get; } = Path.Combine(Path.GetTempPath(), "LanraVio_ODT");

    /// <summary>
    /// Any failure is told on StatusChanged and gives false; true only when setup.exe is in
    /// OdtFolder after the extraction.
    /// </summary>
    public async Task<bool> DownloadAndExtractAsync()
    {
        try
        {
            Directory.CreateDirectory(OdtFolder);
            var exePath = Path.Combine(OdtFolder, "officedeploymenttool.exe");

            StatusChanged?.Invoke($"Letöltés: {DownloadUrl}");
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(DownloadUrl))
            {
                response.EnsureSuccessStatusCode();
                await File.WriteAllBytesAsync(exePath, await response.Content.ReadAsByteArrayAsync());
            }

            StatusChanged?.Invoke("ODT kicsomagolása...");
            await new ProcessRunner().RunAsync(exePath, $"/extract:\"{OdtFolder}\" /quiet");

            if (!File.Exists(Path.Combine(OdtFolder, "setup.exe")))
            {
                StatusChanged?.Invoke("HIBA: A setup.exe nem található a kicsomagolt ODT-ben.");
                return false;
            }
            StatusChanged?.Invoke("ODT kész.");
            return true;
        }
        catch (Exception ex)
        {
            StatusChanged?.Invoke($"HIBA: Az ODT letöltése vagy kicsomagolása sikertelen: {ex.Message}");
            return false;
        }
    }

    public async Task<int> RunSetupAsync(string xmlPath, Action<string> output)
    {
        var runner = new ProcessRunner();
        runner.OutputReceived += output;
        return await runner.RunAsync(Path.Combine(OdtFolder, "setup.exe"), $"/configure \"{xmlPath}\"");
    }

    /// <summary>
    /// Removal is the same configure run; the XML holds the Remove element.
    /// </summary>
    public Task<int> RunRemoveAsync(string xmlPath, Action<string> output) => RunSetupAsync(xmlPath, output);
}
