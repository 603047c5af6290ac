using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
using com.ellerix.rss;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests {
    /// <summary>
    /// Starts RSSConfig once for the test run, with a working directory of its own.
    /// </summary>
    public class Setup {
        private static string working;

        public static string initialize() {
            if (working == null) {
                working = Path.Combine(Path.GetTempPath(), "rss-tests-" + Guid.NewGuid().ToString("N"));
                System.IO.Directory.CreateDirectory(working);
                Registry.CurrentUser.CreateSubKey("Software\\FX Development, Inc.\\ReallySimpleSnagger").SetValue("WorkingDirectory", working);
                RSSConfig.initialize("tests");
            }
            return working;
        }

        /// <summary>
        /// Runs a program of the output folder and returns what it wrote to standard output.
        /// </summary>
        public static string runProgram(string program, string arguments, out int exitCode) {
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program), arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();

            process.WaitForExit();
            exitCode = process.ExitCode;
            return output;
        }

        public static string temporaryDirectory() {
            string dir = Path.Combine(Path.GetTempPath(), "rss-test-" + Guid.NewGuid().ToString("N"));

            System.IO.Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
