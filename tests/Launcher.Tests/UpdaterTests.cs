/*
 * Runs LauncherUpdater.exe as a child process and checks the files it leaves in a scratch folder.
 * Each test passes a process Id and a quoted installer path, then waits up to ten seconds for the
 * updater to exit. One test downloads the installer from a release mirror. The others copy
 * TrainDriver2.exe in its place. The tests then check for arguments.txt, for the installer being
 * gone or kept, and for the absence of exceptions.txt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Launcher.Internal.Model.Program;
using Xunit;

namespace Launcher.Tests
{
    [Collection("Server")]
    public class UpdaterTests
    {
        /// <summary>
        /// The updater is started straight from the test output folder, without the shell. Its
        /// working directory is the scratch folder, where the assertions look for its files.
        /// </summary>
        private static Process StartUpdater(string folder, string arguments)
        {
            return Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LauncherUpdater.exe"), arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = folder
            });
        }

        [Fact]
        public async Task LauncherInstallerIsDownloadedThenRunAndDeletedByTheUpdater()
        {
            var controller = new ProgramController();
            // GetLauncherRelease must run before LauncherRelease is read, because the mirror list
            // comes from it.
            controller.GetLauncherRelease();
            var mirror = DownloadController.GetMirrorAddress(ProgramController.LauncherRelease.Mirrors);
            var folder = ServerFixture.NewFolder();
            var installer = Path.Combine(folder, "launcher-setup.exe");
            // Both callbacks are empty delegates; only the downloaded file matters here.
            await DownloadController.DownloadFileAsync(mirror.Url, installer, delegate { }, delegate { });

            // The first argument is the Id of a process that lives about one second. The installer
            // path is quoted so a path with spaces stays one argument.
            using (var launcher = Process.Start("sleep", "1"))
            using (var updater = StartUpdater(folder, $"{launcher.Id} \"{installer}\""))
            {
                // The wait gives the updater 10000 ms; a false result means it was still running.
                Assert.True(updater.WaitForExit(10000));
                launcher.WaitForExit();
            }

            // arguments.txt shows the installer ran, the missing installer shows it was deleted,
            // and no exceptions.txt means no error was written.
            Assert.True(File.Exists(Path.Combine(folder, "arguments.txt")));
            Assert.False(File.Exists(installer));
            Assert.False(File.Exists(Path.Combine(folder, "exceptions.txt")));
        }

        [Fact]
        public void UpdaterRunsTheInstallerWhenTheLauncherHasAlreadyExited()
        {
            var folder = ServerFixture.NewFolder();
            var installer = Path.Combine(folder, "launcher-setup.exe");
            // A local executable is copied in as the installer, so this test needs no download.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrainDriver2.exe"), installer);
            int launcherId;
            // The process is waited on before its Id is read, so the updater gets the Id of a
            // process that has already exited.
            using (var launcher = Process.Start("true"))
            {
                launcher.WaitForExit();
                launcherId = launcher.Id;
            }

            using (var updater = StartUpdater(folder, $"{launcherId} \"{installer}\""))
                Assert.True(updater.WaitForExit(10000));

            Assert.True(File.Exists(Path.Combine(folder, "arguments.txt")));
            Assert.False(File.Exists(installer));
        }

        [Fact]
        public void UpdaterWithAWrongArgumentCountRunsNothing()
        {
            var folder = ServerFixture.NewFolder();
            var installer = Path.Combine(folder, "launcher-setup.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrainDriver2.exe"), installer);

            // Only the installer path is passed, so the installer must stay in place and
            // arguments.txt must not appear.
            using (var updater = StartUpdater(folder, $"\"{installer}\""))
                Assert.True(updater.WaitForExit(10000));

            Assert.True(File.Exists(installer));
            Assert.False(File.Exists(Path.Combine(folder, "arguments.txt")));
        }
    }
}
