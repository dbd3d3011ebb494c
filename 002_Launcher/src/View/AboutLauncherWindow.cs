/*
 * Shows the running launcher version and a change log passed in by the caller. Each entry is
 * flattened into an anonymous row for the items control. A null list means the log could not be
 * fetched, so an error text is shown instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Launcher.Internal.Model.Program;
using Launcher.Internal.Model.Types;

namespace Launcher.View
{
    /// <summary>
    /// Launcher version and its change log
    /// </summary>
    public partial class AboutLauncherWindow : Window
    {
        public AboutLauncherWindow(List<ChangeLog> changeLogs)
        {
            this.InitializeComponent();
            this.Title = $"{FindResource("AboutLauncher")}";
            this.TextBlockVersion.Text = $"{FindResource("Launcher")} {ProgramController.LauncherVersion}";
            // For a null list, the localized connection error is appended under the version, and
            // the change log stays empty.
            if (changeLogs == null)
            {
                this.TextBlockVersion.Text += Environment.NewLine + FindResource("ServerErrorConnected");
                return;
            }

            // Each entry's notes are joined into one bulleted text. For example, notes "A" and "B"
            // become "- A" and "- B" on separate lines.
            this.ItemsControlChangeLogs.ItemsSource = changeLogs.Select(changeLog => new
            {
                changeLog.Version,
                changeLog.Date,
                Notes = string.Join(Environment.NewLine, changeLog.Notes.Select(note => $"- {note}"))
            }).ToList();
        }

        /// <summary>
        /// DragMove only works while the left button is pressed, so the other buttons are ignored.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) {
                DragMove();
            }
        }

        private void ImageLauncherExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void ImageLauncherMinimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
