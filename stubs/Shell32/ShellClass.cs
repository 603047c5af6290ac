// STAND-IN for the Windows shell (Shell32), which these machines lack. It is not the real
// interop assembly: Open writes the folder or URL it was asked to open to standard output and
// hands it to xdg-open where that program exists.
using System;
using System.Diagnostics;
using System.IO;

namespace Shell32 {
    public class ShellClass {
        public void Open(object target) {
            Console.WriteLine("Shell open: " + target);
            if (File.Exists("/usr/bin/xdg-open")) {
                ProcessStartInfo start = new ProcessStartInfo("/usr/bin/xdg-open", "\"" + target + "\"");

                start.UseShellExecute = false;
                Process.Start(start);
            }
        }
    }
}
