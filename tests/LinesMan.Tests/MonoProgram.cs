/*
 * Finds the built programs, makes a fresh scratch folder per test, and runs an exe under mono with
 * its output captured and a time limit.
 */
using System;
using System.Diagnostics;
using System.IO;

/// <summary>Runs the programs built into the shared bin/ folder under Mono, as they run here.</summary>
static class MonoProgram
{
    public static string Bin
    {
        get
        {
            // Climbs parent folders from the test's base directory until one holds LinesMan.sln,
            // so the tests must run somewhere under the solution folder.
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "LinesMan.sln")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "bin");
        }
    }

    /// <summary>A new folder of the test's own.</summary>
    public static string NewFolder()
    {
        // The "N" format gives 32 hex digits with no hyphens, so each call gets a distinct folder
        // name under the temp path.
        string dir = Path.Combine(Path.GetTempPath(), "linesman-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static (int ExitCode, string Output) Run(string exe, string arguments, string workingDirectory)
    {
        // The exe path is quoted so a path with spaces stays one argument; the arguments follow as
        // given.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.Environment.Remove("DISPLAY");
        using (Process process = Process.Start(info))
        {
            // Standard output comes first in the returned text, then standard error.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            // Waits up to 120000 ms, that is two minutes; a program still running then is killed
            // and the test fails with a timeout.
            if (!process.WaitForExit(120000))
            {
                process.Kill();
                throw new TimeoutException(exe + " did not end");
            }
            return (process.ExitCode, output);
        }
    }
}
