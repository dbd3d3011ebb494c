/*
 * Edits the shared ProgramController.User: language, install path, private session password and
 * the intro flag. Each value is written to the user as soon as its control changes. LoadUserData
 * fills the controls in the constructor, and the handlers push changes back. Settings are saved
 * when the window is closed through the exit image. The reset image replaces the user with a fresh
 * one, saves it and restarts the launcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Launcher.External;
using Launcher.Internal;
using Launcher.Internal.Model.Program;

namespace Launcher.View
{
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            this.InitializeComponent();
            this.Title = $"{FindResource("Settings")}";
            this.LoadUserData();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) {
                DragMove();
            }
        }

        private void ImageLauncherExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Settings are written on this close path only; minimizing does not save.
            ProgramController.User.SaveUserSettings();
            this.Close();
        }

        private void ImageLauncherMinimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void ComboBoxLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected index is cast to the Language enum, so the combo items must follow the
            // enum's order. The enum name is stored, then LoadUserLanguage applies it.
            ProgramController.User.SetLanguage(((Internal.Enum.Language) this.ComboBoxLanguage.SelectedIndex).ToString());
            ProgramController.User.LoadUserLanguage();
        }

        private void TextBoxInstallPath_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            string basePath;

            // With no install path set, the dialog starts in a fixed subfolder of the company
            // folder under common application data; otherwise it starts at the saved path.
            if (string.IsNullOrEmpty(ProgramController.User.InstallPath)) {
                basePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    ProgramController.VersionInfo.CompanyName, "TrainDriver2");

            }
            else {
                basePath = ProgramController.User.InstallPath;
            }
            
            // Creates the start folder and its parents if missing, so the dialog can open there;
            // an existing folder is left as it is.
            Directory.CreateDirectory(basePath);
            using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                fbd.SelectedPath = basePath;
                fbd.Description = $"{FindResource("SelectDirectory")}";
                fbd.ShowNewFolderButton = true;
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                // Cancel or a blank selection leaves both the stored path and the text box
                // unchanged.
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    ProgramController.User.SetInstallPath(fbd.SelectedPath);
                    this.TextBoxInstallPath.Text = fbd.SelectedPath;
                }
            }
        }

        private void TextBoxPrivateSession_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is stored only when NotEmpty accepts it; otherwise an empty string is
            // stored.
            ProgramController.User.SetPrivateSessionPassword(this.TextBoxPrivateSession.Text.NotEmpty()
                ? this.TextBoxPrivateSession.Text
                : string.Empty);
        }

        private void CheckBoxIntro_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is set in LoadUserData during the constructor, before the window has
            // loaded; this guard keeps those initial events from writing back.
            if (!this.IsLoaded) return;
            ProgramController.User.SetShowIntro(this.CheckBoxIntro.IsChecked.GetValueOrDefault());
        }

        private void CheckBoxIntro_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded) return;
            // An unchecked box normally yields false; an indeterminate null value is stored as
            // true.
            ProgramController.User.SetShowIntro(this.CheckBoxIntro.IsChecked ?? true);
        }

        private void LoadUserData()
        {
            // Selects the combo index of the enum value whose name matches the stored language; if
            // none matches, the selection is left unchanged.
            foreach (Internal.Enum.Language lan in EnumUtil.GetValues<Internal.Enum.Language>())
            {
                if (lan.ToString().Equals(ProgramController.User.Language))
                {
                    this.ComboBoxLanguage.SelectedIndex = (int) lan;
                }
            }

            this.TextBoxPrivateSession.Text = ProgramController.User.PrivateSessionPassword;
            this.CheckBoxIntro.IsChecked = ProgramController.User.ShowIntro;
            this.TextBoxInstallPath.Text = ProgramController.User.InstallPath;
        }

        private void ImageLauncherOpenFolders_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens three Explorer windows: the launcher's program data folder, the folder holding
            // the per-user roaming-and-local configuration file, and the launcher's own directory.
            System.Diagnostics.Process.Start("explorer.exe", ProgramController.ProgramDataDirectory("Launcher"));
            System.Diagnostics.Process.Start("explorer.exe", Directory
                .GetParent(System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration
                    .ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath).ToString());
            System.Diagnostics.Process.Start("explorer.exe", ProgramController.LauncherDirectoryPath);
        }

        private void ImageLauncherReset_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any answer other than Yes returns without changes.
            if (CustomMessageBox.ShowYesNo(this.FindResource("RemoveDataQuestion").ToString(),
                this.FindResource("Information").ToString(),
                this.FindResource("Yes").ToString(), this.FindResource("No").ToString(),
                MessageBoxImage.Asterisk) != MessageBoxResult.Yes) return;
            // A fresh User replaces the shared one and is saved at once, overwriting the stored
            // settings. A new launcher process then starts with the "restart" argument, and this
            // one exits with code 0.
            ProgramController.User = new Internal.Model.Types.User();
            ProgramController.User.SaveUserSettings();
            System.Diagnostics.Process.Start(ProgramController.LauncherEntryAssembly.Location, "restart");
            Environment.Exit(0);
        }
    }
}
