/*
 * Keeps one release manager window that lists the simulator versions the user's groups may see,
 * and lets the user install or pick the default one. Installing runs several steps in order:
 * launcher version check, disk space check, download with progress, CRC check, background
 * extraction, then FinishInstall on the UI thread. The button is disabled for the whole install
 * and re-enabled on each exit path. Closing only hides the window, so the same instance is reused
 * and its list is rebuilt each time it becomes visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Launcher.Internal;
using Launcher.Internal.Enum;
using Launcher.Internal.Model.Program;
using Launcher.Internal.Model.Types;

namespace Launcher.View
{
    /// <summary>
    /// Install simulator versions and choose the default one
    /// </summary>
    public partial class ReleaseManagerWindow : Window
    {
        /// <summary>
        /// Created on the first read of ReleaseInstance.
        /// </summary>
        private static ReleaseManagerWindow releaseInstance;

        /// <summary>
        /// Kept in the same order as the ListView's rows, so SelectedIndex can index into it
        /// directly.
        /// </summary>
        private List<Simulator> releases = new List<Simulator>();

        /// <summary>
        /// The one release manager, hidden when closed
        /// </summary>
        public static ReleaseManagerWindow ReleaseInstance => releaseInstance ??= new ReleaseManagerWindow();

        private ReleaseManagerWindow()
        {
            this.InitializeComponent();
            this.Title = $"{FindResource("ReleaseManager")}";
        }

        /// <summary>
        /// List the simulator versions whose release the user may see
        /// </summary>
        private void LoadReleases()
        {
            // A simulator is listed only when it has a release that shares at least one access
            // group with the user. For example, release groups {beta} and user groups {public}
            // exclude it.
            this.releases = ProgramController.Simulators
                .Where(simulator => simulator.Release != null &&
                                    simulator.Release.AccessGroups.Intersect(ProgramController.User.Groups).Any())
                .ToList();
            // Each row shows localized Yes/No texts for whether the version is installed and
            // whether it is the default.
            this.ListViewReleases.ItemsSource = this.releases.Select(simulator => new
            {
                simulator.Version,
                simulator.Release.Date,
                Installed = FindResource(simulator.Exist() ? "Yes" : "No"),
                Default = FindResource(simulator.IsDefault ? "Yes" : "No")
            }).ToList();
        }

        private Simulator SelectedSimulator()
        {
            // SelectedIndex is -1 when nothing is selected, which gives null.
            return this.ListViewReleases.SelectedIndex < 0 ? null : this.releases[this.ListViewReleases.SelectedIndex];
        }

        /// <summary>
        /// Make the simulator version the default one and store the installed versions
        /// </summary>
        private void SetDefault(Simulator simulator)
        {
            // Only the passed simulator ends up flagged as default, and every other one is
            // cleared. The settings are then saved and the list is reloaded, so the Default column
            // updates.
            foreach (var installed in ProgramController.Simulators)
                installed.IsDefault = installed == simulator;
            ProgramController.User.SaveUserSettings();
            this.LoadReleases();
        }

        private void ListViewReleases_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var simulator = this.SelectedSimulator();
            // Selecting an installed version that is not yet the default makes it the default at
            // once. Rows that are not installed just stay selected for Install.
            if (simulator != null && simulator.Exist() && !simulator.IsDefault) this.SetDefault(simulator);
        }

        private async void ButtonInstall_Click(object sender, RoutedEventArgs e)
        {
            var simulator = this.SelectedSimulator();
            if (simulator == null) return;
            // A release that needs a newer launcher is refused before anything is downloaded.
            if (!simulator.Release.ValidLauncherVersion())
            {
                CustomMessageBox.Show(FindResource("NewerLauncherRequired").ToString());
                return;
            }

            // The install root is the user's InstallPath, or
            // CommonApplicationData\<company>\TrainDriver2 when it is empty. Each version gets its
            // own subfolder, such as root\1.4.0.
            var installPath = ProgramController.User.InstallPath.NotEmpty()
                ? ProgramController.User.InstallPath
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    ProgramController.VersionInfo.CompanyName, "TrainDriver2");
            var folder = Path.Combine(installPath, simulator.Version);

            try
            {
                // Disabling the button blocks a second install while this one runs.
                this.ButtonInstall.IsEnabled = false;
                Directory.CreateDirectory(folder);
                var mirror = DownloadController.GetMirrorAddress(simulator.Release.Mirrors);
                // The remote file size is compared with the free space on the target folder's
                // drive before any download starts.
                if (DownloadController.GetSizeOfFileToDownload(mirror.Url) > DownloadController.GetAvailableDiskSize(folder))
                {
                    CustomMessageBox.Show(FindResource("NotEnoughSpace").ToString());
                    this.ButtonInstall.IsEnabled = true;
                    return;
                }

                var archive = Path.Combine(folder, Path.GetFileName(new Uri(mirror.Url).LocalPath));
                // Progress may arrive off the UI thread, so updates go through InvokeIfRequired.
                // An example status is "42% - 3.50 MB/s - 12 s".
                await DownloadController.DownloadFileAsync(mirror.Url, archive, downloadInfo => this.InvokeIfRequired(() =>
                {
                    this.ProgressBarInstall.Value = downloadInfo.Percentage;
                    this.TextBlockProgress.Text = $"{downloadInfo.Percentage}% - {downloadInfo.Speed():0.00} MB/s - {downloadInfo.Eta():0} s";
                }), delegate { });

                // On a CRC mismatch the archive is deleted, so the bad file is not left in the
                // version folder.
                if (!DownloadController.CheckFileHash(simulator.Release.CrcHash, archive))
                {
                    File.Delete(archive);
                    CustomMessageBox.Show(FindResource("BadChecksum").ToString());
                    this.ButtonInstall.IsEnabled = true;
                    return;
                }

                // Extraction runs in the background and this method returns. The completion
                // callback moves FinishInstall onto the UI thread.
                DownloadController.ArchiveDecompression(archive, folder,
                    percentDone => this.InvokeIfRequired(() => this.ProgressBarInstall.Value = percentDone),
                    () => this.InvokeIfRequired(() => this.FinishInstall(simulator, archive)));
            }
            catch (Exception ex)
            {
                // Failures before extraction starts are logged and shown, and the button is
                // re-enabled.
                this.ShowFailure(ex);
            }
        }

        /// <summary>
        /// After extraction: remove the archive, check the release files and make the version the default one
        /// </summary>
        private async void FinishInstall(Simulator simulator, string archive)
        {
            try
            {
                File.Delete(archive);
                // The simulator's executable is expected directly inside the version folder, which
                // is the archive's directory.
                simulator.Path = Path.Combine(Path.GetDirectoryName(archive), ProgramController.SimulatorExeName);
                // Integrity is checked once for each distinct file type in the release.
                foreach (var fileType in simulator.Release.Files.Select(file => file.Type).Distinct())
                    await DownloadController.CheckFilesIntegration(simulator, fileType);
                // A freshly installed version becomes the default, and this is saved to the user
                // settings.
                this.SetDefault(simulator);
                this.TextBlockProgress.Text = string.Empty;
                this.ButtonInstall.IsEnabled = true;
            }
            catch (Exception ex)
            {
                this.ShowFailure(ex);
            }
        }

        private void ShowFailure(Exception ex)
        {
            ProgramController.Log(ex.ToString(), LogType.Exception);
            CustomMessageBox.Show(ex.Message, FindResource("SomethingWrong").ToString());
            // Re-enabling the button here lets the user retry after any failure.
            this.ButtonInstall.IsEnabled = true;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The list is rebuilt on each show, so a reopened window reflects changes made since
            // it was hidden.
            if (this.IsVisible) this.LoadReleases();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A closed WPF window cannot be shown again, so closing is cancelled and the single
            // instance is hidden for reuse.
            e.Cancel = true;
            this.Hide();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) {
                DragMove();
            }
        }

        private void ImageLauncherExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Close goes through Window_Closing, so the exit image only hides the window.
            this.Close();
        }

        private void ImageLauncherMinimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
