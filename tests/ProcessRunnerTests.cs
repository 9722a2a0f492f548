/*
 * Runs sh commands through ProcessRunner to check the exit code, the per-line output events and
 * the captured text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanraVio.Services;
using Xunit;

namespace LanraVio.Tests;

public class ProcessRunnerTests
{
    [Fact]
    public async Task HandsOnOutputErrorsAndTheExitCode()
    {
        var lines = new List<string>();
        var runner = new ProcessRunner();
        // The handler locks the list in case output and error lines are raised on different
        // threads.
        runner.OutputReceived += line => { lock (lines) lines.Add(line); };

        var exitCode = await runner.RunAsync("sh", "-c \"echo kimenet; echo baj >&2; exit 3\"");

        Assert.Equal(3, exitCode);
        Assert.Contains("kimenet", lines);
        // Standard error lines are expected with a [HIBA] prefix, standard output lines unchanged.
        Assert.Contains("[HIBA] baj", lines);
    }

    [Fact]
    public async Task CaptureReturnsTheWholeOutput()
    {
        var output = await new ProcessRunner().RunAndCaptureAsync("sh", "-c \"echo egy; echo ketto\"");

        // Each echo ends in a newline, so the captured text keeps both line breaks.
        Assert.Equal("egy\nketto\n", output.Replace("\r\n", "\n"));
    }
}
