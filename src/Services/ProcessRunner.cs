/*
 * Starts external processes without a window and waits for them off the calling thread. RunAsync
 * passes each redirected stdout and stderr line to OutputReceived and returns the exit code.
 * RunAndCaptureAsync subscribes a temporary handler to gather those lines into one string.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace LanraVio.Services;

public class ProcessRunner
{
    public event Action<string>? OutputReceived;

    public async Task<int> RunAsync(string fileName, string arguments, bool redirectOutput = true)
    {
        var psi = new ProcessStartInfo
        {
            FileName = fileName,
            Arguments = arguments,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = redirectOutput,
            RedirectStandardError = redirectOutput,
            StandardOutputEncoding = redirectOutput ? Encoding.UTF8 : null,
            StandardErrorEncoding = redirectOutput ? Encoding.UTF8 : null
        };

        using var process = new Process { StartInfo = psi };

        if (redirectOutput)
        {
            process.OutputDataReceived += (_, e) =>
            {
                if (e.Data != null) OutputReceived?.Invoke(e.Data);
            };
            process.ErrorDataReceived += (_, e) =>
            {
                // Stderr lines get a "[HIBA] " prefix. Both handlers run on background threads, so
                // subscribers that touch the UI must marshal back to it.
                if (e.Data != null) OutputReceived?.Invoke($"[HIBA] {e.Data}");
            };
        }

        process.Start();

        if (redirectOutput)
        {
            // Async reads can begin only after Start. With redirectOutput false nothing is read
            // and no events fire.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        // The parameterless WaitForExit also waits for redirected streams to finish, so every line
        // is delivered before the exit code is returned.
        await Task.Run(() => process.WaitForExit());

        return process.ExitCode;
    }

    public async Task<string> RunAndCaptureAsync(string fileName, string arguments)
    {
        var sb = new StringBuilder();
        // The handler is removed after the run, so a later run on this instance starts afresh.
        Action<string> handler = line => sb.AppendLine(line);
        OutputReceived += handler;
        try
        {
            await RunAsync(fileName, arguments, redirectOutput: true);
        }
        finally
        {
            OutputReceived -= handler;
        }
        return sb.ToString();
    }
}
