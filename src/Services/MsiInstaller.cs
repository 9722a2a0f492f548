using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanraVio.Services;

/// <summary>
/// The 2016 disc-image install: download the image, mount it, run its setup.exe, dismount it.
/// </summary>
public class MsiInstaller
{
    public event Action<string>? StatusChanged;
    /// <summary>
    /// Received and total bytes; the total is -1 when the server sends no length.
    /// </summary>
    public event Action<long, long>? DownloadProgress;

    private string? _isoPath;
    private string? _setupPath;

    /// <summary>
    /// Streams the image into the temp folder under the URL's last segment.
    /// </summary>
    public async Task<bool> DownloadIsoAsync(string url)
    {
        try
        {
            _isoPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
            StatusChanged?.Invoke($"Letöltés: {url}");

            using var client = new HttpClient();
            using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            long total = response.Content.Headers.ContentLength ?? -1;

            using var source = await response.Content.ReadAsStreamAsync();
            using var target = File.Create(_isoPath);
            var buffer = new byte[81920];
            long received = 0;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read));
                received += read;
                DownloadProgress?.Invoke(received, total);
            }

            StatusChanged?.Invoke($"ISO mentve: {_isoPath}");
            return true;
        }
        catch (Exception ex)
        {
            StatusChanged?.Invoke($"HIBA: Az ISO letöltése sikertelen: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// True when the mounted image has a drive letter and a setup.exe at its root.
    /// </summary>
    public async Task<bool> MountIsoAsync()
    {
        StatusChanged?.Invoke($"ISO csatolása: {_isoPath}");
        var output = await new ProcessRunner().RunAndCaptureAsync("powershell",
            $"-NoProfile -Command \"(Mount-DiskImage -ImagePath '{_isoPath}' -PassThru | Get-Volume).DriveLetter\"");

        var letter = output.Trim();
        _setupPath = $"{letter}:\\setup.exe";
        if (letter.Length != 1 || !File.Exists(_setupPath))
        {
            StatusChanged?.Invoke($"HIBA: A csatolt ISO-n nem található setup.exe. {output}");
            return false;
        }
        StatusChanged?.Invoke($"ISO csatolva: {letter}:");
        return true;
    }

    public async Task<int> RunSetupAsync(Action<string> output)
    {
        StatusChanged?.Invoke($"Telepítő indítása: {_setupPath}");
        var runner = new ProcessRunner();
        runner.OutputReceived += output;
        return await runner.RunAsync(_setupPath, "");
    }

    public async Task DismountIsoAsync()
    {
        StatusChanged?.Invoke("ISO leválasztása...");
        await new ProcessRunner().RunAsync("powershell",
            $"-NoProfile -Command \"Dismount-DiskImage -ImagePath '{_isoPath}'\"");
    }
}
