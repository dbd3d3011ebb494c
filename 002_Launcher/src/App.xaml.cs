/*
 * Runs the launcher's start-up in a fixed order. It reads elevation, user settings and language,
 * then fetches the launcher release. If a newer release is found, it downloads the installer,
 * hands it to LauncherUpdater.exe and shuts down. Otherwise it gathers installed and remote
 * simulator versions and background images, optionally authenticates, and shows the main window.
 * With an "installMode" argument it also opens the release manager over the main window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Launcher.Internal.Enum;
using Launcher.Internal.Model.Program;
using Launcher.View;

namespace Launcher
{
    /// <summary>
    /// Launcher start: settings, language, self-update, simulator versions, background images, login, main window
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Launcher business logic
        /// </summary>
        public static ProgramController ProgramController = new ProgramController();

        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            ProgramController.IsElevated = ProgramController.IsAdministrator();
            ProgramController.User.LoadUserSettings();
            ProgramController.User.LoadUserLanguage();

            ProgramController.GetLauncherRelease();
            // When the update has started, the application is already shutting down, so the rest
            // of start-up is skipped and no main window opens.
            if (await this.UpdateLauncher()) return;

            ProgramController.GetSimulatorInstalledVersions();
            ProgramController.GetSimulatorRemoteVersions();
            ProgramController.GetBackgroundImages();

            // Authentication only runs when the user chose to keep their login data.
            if (ProgramController.User.SaveUserData) ProgramController.User.Authentication();

            var mainWindow = new MainWindow();
            mainWindow.Show();
            // The release manager is owned by the main window, so it stays above it.
            if (!e.Args.Contains("installMode")) return;
            ReleaseManagerWindow.ReleaseInstance.Owner = mainWindow;
            ReleaseManagerWindow.ReleaseInstance.Show();
        }

        /// <summary>
        /// Download a newer launcher release and hand its installer to LauncherUpdater
        /// </summary>
        /// <returns>true when the launcher shuts down for the update</returns>
        private async Task<bool> UpdateLauncher()
        {
            try
            {
                var launcherVersion = new Version(ProgramController.LauncherVersion.Major,
                    ProgramController.LauncherVersion.Minor, ProgramController.LauncherVersion.Build);
                if (Version.Parse(ProgramController.LauncherRelease.Version) <= launcherVersion) return false;

                var mirror = DownloadController.GetMirrorAddress(ProgramController.LauncherRelease.Mirrors);
                // The installer keeps the file name from the mirror URL's path, so a URL ending in
                // /Setup.exe is saved as Setup.exe in the temp folder.
                var installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(mirror.Url).LocalPath));
                // Both progress callbacks are empty because no update progress is shown.
                await DownloadController.DownloadFileAsync(mirror.Url, installerPath, delegate { }, delegate { });

                // The updater receives this process id and the quoted installer path, so a path
                // with spaces stays one argument.
                Process.Start(Path.Combine(ProgramController.LauncherDirectoryPath, "LauncherUpdater.exe"),
                    $"{Process.GetCurrentProcess().Id} \"{installerPath}\"");
                this.Shutdown();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad version string, a failed download or a failed start,
                // is logged, and start-up continues on the current version.
                ProgramController.Log(ex.ToString(), LogType.Exception);
                return false;
            }
        }
    }
}
