/*
 * Waits for the process with the id in the first argument to exit, runs the installer path in the
 * second, waits for it and deletes it, writing any exception to exceptions.txt in the current
 * directory.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Launcher.Updater {
    class Program {
        static void Main(string[] args) {
            try {
                // Any other argument count skips everything, and the finally block still exits
                // with code 0.
                if (args.Length != 2) return;
                int pid = int.Parse(args[0]);
                string installerPath = args[1];
                try {
                    Process process = Process.GetProcessById(pid);
                    process.WaitForExit();
                } catch (ArgumentException) {
                    // The process has already exited
                }
                Process installer = Process.Start(installerPath);
                if (installer == null) return;
                installer.WaitForExit();
                File.Delete(installerPath);
            } catch (Exception exception) {
                File.WriteAllText(Path.Combine(Directory.GetCurrentDirectory(), "exceptions.txt"), exception.ToString());
            } finally {
                Environment.Exit(0);
            }
        }
    }
}
