/*
 * Tests both download paths against a local HttpListener. The listener serves a fixed 200,000-byte
 * body at one path and returns 404 for every other path. The constructor picks a free port, then
 * starts the listener and a background serve loop. Dispose closes the listener, which ends that
 * loop. Each fact builds its own downloader and collects the events it raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LanraVio.Services;
using Xunit;

namespace LanraVio.Tests;

/// <summary>
/// Runs the downloads against an HTTP server on the loopback address that serves one file.
/// </summary>
public sealed class DownloadTests : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    /// <summary>
    /// The served body is a repeating byte pattern, so a truncated or shifted file would fail the
    /// byte-for-byte comparison.
    /// </summary>
    private readonly byte[] _served = Enumerable.Range(0, 200_000).Select(i => (byte)(i % 251)).ToArray();
    private readonly string _baseUrl;

    public DownloadTests()
    {
        // Binding to port 0 lets the system choose a free port. The probe is stopped at once so
        // the HttpListener can take that port for its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        _baseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(_baseUrl);
        _listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Closing the listener in Dispose makes this await throw. Returning here ends the loop
            // quietly.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }

            if (context.Request.Url!.AbsolutePath == "/Install/office_test.iso")
            {
                // Setting the length sends a Content-Length header, so DownloadIsoAsync reports a
                // real total instead of -1.
                context.Response.ContentLength64 = _served.Length;
                await context.Response.OutputStream.WriteAsync(_served);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            // Closing the response finishes it. For the 404 case, that sends the status with an
            // empty body.
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();

    [Fact]
    public async Task IsoDownloadCountsUpToTheServedLengthAndWritesTheFile()
    {
        var installer = new MsiInstaller();
        var progress = new List<(long Received, long Total)>();
        installer.DownloadProgress += (received, total) => progress.Add((received, total));

        Assert.True(await installer.DownloadIsoAsync(_baseUrl + "Install/office_test.iso"));

        // The last report must show all 200,000 bytes received out of 200,000. Every report must
        // carry the served length as its total.
        Assert.Equal((_served.Length, (long)_served.Length), progress.Last());
        Assert.All(progress, p => Assert.Equal(_served.Length, p.Total));
        // DownloadIsoAsync names the file after the URL's last segment in the temp folder, so the
        // test reads it back from there and deletes it.
        var path = Path.Combine(Path.GetTempPath(), "office_test.iso");
        Assert.Equal(_served, File.ReadAllBytes(path));
        File.Delete(path);
    }

    [Fact]
    public async Task MissingIsoGivesFalseAndTellsWhy()
    {
        var installer = new MsiInstaller();
        var messages = new List<string>();
        installer.StatusChanged += messages.Add;

        // EnsureSuccessStatusCode throws on the 404. Its message includes the status code and
        // reaches StatusChanged after the HIBA prefix.
        Assert.False(await installer.DownloadIsoAsync(_baseUrl + "Install/missing.iso"));
        Assert.Contains(messages, m => m.StartsWith("HIBA") && m.Contains("404"));
    }

    [Fact]
    public async Task FailedToolDownloadGivesFalseAndTellsWhy()
    {
        // Pointing DownloadUrl at the local server makes the tool download fail on the 404 before
        // any extraction is attempted.
        var downloader = new OdtDownloader { DownloadUrl = _baseUrl + "odt/missing.exe" };
        var messages = new List<string>();
        downloader.StatusChanged += messages.Add;

        Assert.False(await downloader.DownloadAndExtractAsync());
        Assert.Contains(messages, m => m.StartsWith("HIBA") && m.Contains("404"));
    }
}
