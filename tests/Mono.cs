/*
 * Starts a mono child process with both output streams captured and returns its exit code with the
 * text of each stream; Bin builds the path of a file in the test output folder to pass as the
 * program argument.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // Runs a program of bin/ with mono, as a user does, with the trace lines shown.
    static class Mono
    {
        public static (int ExitCode, string Out, string Error) Run(string arguments, string workingDirectory = null, bool noUnload = false)
        {
            // Without a given folder the child runs in the test output folder, so relative paths
            // it uses resolve beside the binaries.
            var info = new ProcessStartInfo("mono", arguments)
            {
                WorkingDirectory = workingDirectory ?? AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Routes the runtime's trace output to standard output, where the tests look for the
            // trace lines.
            info.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            if (noUnload)
            {
                info.EnvironmentVariables["MONO_NO_UNLOAD"] = "1";
            }
            using (var process = Process.Start(info))
            {
                // Stderr drains asynchronously while stdout is read to its end; reading one stream
                // fully before the other can deadlock once the child fills the unread pipe.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }

        public static string Bin(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
    }
}
